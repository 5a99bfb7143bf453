/*
 * Debug actions bound to UI controls that change resources. addResource and AddResourceFromScroll
 * parse an amount and look up a resource model by name. They apply a modification to it through
 * the user-data manager, unless the resulting value would drop below zero. ModifyTimeResourse
 * changes the time resource of the running in-game session through the shuffle cycle controller.
 * ToolAction is empty, so everything happens through these public handlers.
 */
using System;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using GEM;
using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    public class ResourcesGiver : BaseDebugTool
    {
        /// <summary>
        /// Looked up again on every access, and cast to ShuffleInGameCycleController. The scene
        /// must have that controller registered.
        /// </summary>
        private BaseInGameCycleController ingameCycleController
        {
            get { return (ShuffleInGameCycleController) SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)); }
        }

        protected override void ToolAction()
        {
        }

        public void addRum(UIInput input)
        {
            addResource("rum", input);
        }

        public void addResource(string resourceName, UIInput input)
        {
            // Trimmed so that names with stray spaces from the UI still match model names.
            resourceName = resourceName.Trim();
            var amountStr = input.value;

            int amount;
            // Text such as "abc" is logged and ignored; "-3" parses and removes three.
            if (!int.TryParse(amountStr, out amount))
            {
                Debug.LogErrorFormat("Unable to parse :: {0} :: as int", amountStr);
                return;
            }
        
            // A false result covers both an unknown resource name and an amount that would push
            // the value below zero.
            if (!ResourceModification(resourceName, amount))
                Debug.LogErrorFormat("Unable to create modification ResourceName :: {0} :: ResourceAmount :: {1} :: ", resourceName, amount);
        }

        public void AddResourceFromScroll(UIPopupList scroll, UIInput input)
        {
            var resourceName = scroll.value;
            addResource(resourceName, input);
        }

        private bool ResourceModification(string resourceName, int amount)
        {
            var geManager = (AbstractGEManager) ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            var mManager = (CommonGEModelManager) geManager.getModelManager();
            var udManager = (QUAVATRAUserDataManger) geManager.getUserDataManager();

            var res = mManager.getModelByName(typeof (ResourceModel), resourceName) as ResourceModel;

            if (res == null)
                return false;

            // Example: value 5 with amount -7 gives -2, so nothing is applied and false is
            // returned; amount -5 gives 0 and is allowed.
            if (res.ResourceUserData.Value + amount < 0)
                return false;
        
            var modifications = res.ResourceUserData.CreateModificationByValue(amount, false);
            udManager.applayUDModifications(modifications, true);
            return true;

        }

        public void ModifyTimeResourse(UIInput input)
        {
            var deltaStr = input.value;
            var delta = 0;
            // When parsing fails, TryParse leaves delta at 0, so ModifyTime still runs but with a
            // change of 0.
            int.TryParse(deltaStr, out delta);
            ModifyTime(delta);
        }
        private void ModifyTime(int delta)
        {
            // Takes the first in-game resource whose model is a TimesInGameResourceModel. Without
            // one, nothing changes.
            var timeRes = ingameCycleController.CurrentInGameResources.Find(r => r.inGameResorceModel is TimesInGameResourceModel);
            if (timeRes != null)
                (timeRes as InGameResourceTime).ModifyAmount(delta);
        }

    }
}
