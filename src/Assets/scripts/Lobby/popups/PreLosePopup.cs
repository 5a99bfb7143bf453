/*
 * Popup shown before a loss, offering to restore the first used-up in-game resource through a
 * matching restoring schema, or to replay. Initialize stores the counter and picks the schema by
 * the resource's type. If no resource is used up, the popup closes at once as a restore with zero
 * delay. Start subscribes to every schema's success and failure events and OnDestroy removes them.
 * Success records the delay and closes; failure takes the close path. Callers then read
 * IsOverchargingInGameResource, OverchargingInGameResourceDelay and IsReplayRequest.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.inGameResource;
using UnityUtils.GameEventModule;
using System.Collections.Generic;
using UnityEngine;
using GEM;
using ComponentProvider = Assets.Modules.utils.singletone.ComponentProvider;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;

namespace Assets.scripts.lobby.popups
{
    public class PreLosePopup : BaseNGUIPopup
    {
        public List<InGameResourceRestoringSchema> resourceRestoringSchemas;

        public bool IsOverchargingInGameResource { get; private set; }
        public float OverchargingInGameResourceDelay { get; private set; }
        public bool IsReplayRequest { get; private set; }

        private CommonGEModelManager _mManager;
        /// <summary>
        /// Fetched from the provider on first use and cached, so later reads reuse it.
        /// </summary>
        private CommonGEModelManager mManager
        {
            get
            {
                if (_mManager == null)
                {
                    AbstractGEManager geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
                    _mManager = (CommonGEModelManager)geManager.getModelManager();
                }

                return _mManager;
            }
        }

        public int PreloseCounter { get; protected set; }

        public virtual void onReplayButton()
        {
            // Same life rule as the lose popup: infinite lives or a positive count allow replay.
            // Otherwise the get-lives popup at a fixed resource path opens and this one stays.
            if (mManager.LifeResource.ResourceUserData.IsInfinited || mManager.LifeResource.ResourceUserData.Value > 0)
            {
                IsReplayRequest = true;
                Singleton<PopupManager>.Instance.closePopup(this);
            }
            else
            {
                Singleton<PopupManager>.Instance.OpenPopup("GetLifes/jb_GetLifesPopup");
            }
        }

        public virtual void Initialize(List<Boost> _skills, List<InGameResource> inGameResources, int counter)
        {
            PreloseCounter = counter;

            // SetInGameResources may already close the popup before Initialize returns, when
            // nothing is used up.
            SetSkills(_skills);
            SetInGameResources(inGameResources);
        }

        protected virtual void SetSkills(List<Boost> _skills)
        {
            // The base version only logs a warning; the skill list is not used.
            Debug.LogWarning("restoringSchema doesnt have findBoos, we've got rid of it, so if everything alright, remove this log or even this method");
        }

        protected virtual InGameResourceRestoringSchema SetInGameResources(List<InGameResource> inGameResources)
        {
            InGameResource endedInGameResource = null;
            // Takes the first non-null resource whose isEnded is set; nulls and active resources
            // are skipped.
            for (int i = 0; i < inGameResources.Count; ++i)
            {
                InGameResource inGameResource = inGameResources[i];
                if (inGameResource == null || !inGameResource.isEnded)
                {
                    continue;
                }

                endedInGameResource = inGameResource;
                break;
            }

            if (endedInGameResource == null)
            {
                // With nothing used up, this counts as restored with no delay, which closes the
                // popup, and null is returned.
                onSuccessResourceRestoring(0f);
                return null;
            }

            string inGameResType = endedInGameResource.inGameResorceModel.Type;

            InGameResourceRestoringSchema restoringSchema = null;
            // Schemas are matched by exact, case-sensitive ordinal type name, and the first match
            // wins.
            for (int i = 0; i < resourceRestoringSchemas.Count; ++i)
            {
                InGameResourceRestoringSchema restoringSchemaResource = resourceRestoringSchemas[i];
                var compareResult = string.Compare(restoringSchemaResource.InGameResourcesTypeName, inGameResType, System.StringComparison.Ordinal);
                if (compareResult != 0)
                {
                    continue;
                }

                restoringSchema = restoringSchemaResource;
                break;
            }

            // With no schema for the type, or one without skill products, nothing is shown and
            // null is returned, leaving the popup open.
            if (restoringSchema == null || restoringSchema.SkillProducts == null)
            {
                return null;
            }

            restoringSchema.ResourceView.SetActive(true);
            return restoringSchema;
        }

        protected void onSuccessResourceRestoringEvent(InGameResourceRestoringSchema schema, float delay)
        {
            onSuccessResourceRestoring(delay);
        }

        protected void OnRestoringFailed(InGameResourceRestoringSchema schema)
        {
            // A failed restore takes the close path, so the over-charging flag is not set by it.
            onCloseButton();
        }

        protected void onSuccessResourceRestoring(float delay)
        {
            IsOverchargingInGameResource = true;
            OverchargingInGameResourceDelay = delay;
            Singleton<PopupManager>.Instance.closePopup(this);
        }

        protected override void Start()
        {
            base.Start();

            for (int i = 0; i < resourceRestoringSchemas.Count; ++i)
            {
                InGameResourceRestoringSchema restoringSchema = resourceRestoringSchemas[i];
                restoringSchema.SuccessResourceRestoringEventHandler += onSuccessResourceRestoringEvent;
                restoringSchema.ResourceRestoringFailed += OnRestoringFailed;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            for (int i = 0; i < resourceRestoringSchemas.Count; ++i)
            {
                InGameResourceRestoringSchema restoringSchema = resourceRestoringSchemas[i];
                restoringSchema.SuccessResourceRestoringEventHandler -= onSuccessResourceRestoringEvent;
                restoringSchema.ResourceRestoringFailed -= OnRestoringFailed;
            }
        }
    }
}
