/*
 * Base component for a bubble that shows an intention icon beside a character. Show activates the
 * object, records the character and icon names, loads the icon texture and hands it to the
 * subclass to build the bubble, then binds it to its target and only then marks it ready. After
 * that, Update moves it with the target every frame. Unlike the bark blob it has no timer, and
 * hiding is up to the subclass.
 */
using AssetBundles;
using Singleton = Assets.Modules.utils.singletone.Singleton<AssetBundles.CommonAssetBundleManager>;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public abstract class AbstractBarkIntentionBlob :  MonoBehaviour
    {

        protected const string ICONS_FOLDER = "IntentionIcons/";

        protected bool inited;
        protected string characterName;

        #region Parameters

        public string IconName { get; private set; }  
        #endregion

        #region Initialization

        public virtual void Show (string characterName, string iconName)
        {
            gameObject.SetActive(true);
            this.IconName = iconName;
            this.characterName = characterName;
            SetupBlob(LoadIcon(iconName));
            SetupFollowTarget();
            this.inited = true;
        }
        /// <summary>
        /// Loads IntentionIcons/&lt;name&gt;.png from the common asset bundle manager; a missing
        /// resource or one that is not a Texture2D is logged and yields null, so SetupBlob must
        /// cope with a null texture.
        /// </summary>
        private Texture2D LoadIcon(string iconName)
        {
            UnityEngine.Object bundleResource = null;
            bundleResource = Singleton.Instance.LoadResource(ICONS_FOLDER + iconName + ".png");

            if (bundleResource == null)
            {
                DebugConsole.Log("Cant load blob icon IntentionIcons/" + iconName + ".png", LogType.Error, false);
                return null;
            }
            if (bundleResource is Texture2D == false)
            {
                DebugConsole.Log("Loaded icon is not Texture2D IntentionIcons/" + iconName + ".png", LogType.Error, false);
                return null;
            }
            return bundleResource as Texture2D;
        }

        #endregion
        
        public abstract void Hide();
        

        /// <summary>
        /// Создание блоба.
        /// </summary>
        protected abstract void SetupBlob(Texture2D iconTexture);

        /// <summary>
        /// Привязка к цели.
        /// </summary>
        protected abstract void SetupFollowTarget();
        protected abstract void FollowTarget();


        #region Private methods

        private void Update()
        {
            if (!inited)
                return;
            FollowTarget();
        }

        #endregion

    }
}
