/*
 * Instantiates offer buttons from asset-bundle prefabs. The prefab path is built from a folder and
 * the model's buttonName, then loaded through CommonAssetBundleManager and checked for an
 * OfferButton component. The prefab is cloned under a parent, given a reset local transform and
 * set up with the model. CreateLobbyFactory supplies the default folder and bundle.
 */
using AssetBundles;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Sales
{
    public class OfferButtonsFactory
    {
        public const string LOBBY_FACTORY_BUTTONS_FOLDER = "Assets/_Project/Bundles/Common/OfferButtons";
        public const string LOBBY_FACTORY_BUTTONS_ASSETBUNDLE = "res";

        private string buttonsFolder;
        private string buttonsAssetBundle;

        public OfferButtonsFactory(string buttonsFolder, string buttonsAssetBundle)
        {
            this.buttonsFolder = buttonsFolder;
            this.buttonsAssetBundle = buttonsAssetBundle;
        }

        public static OfferButtonsFactory CreateLobbyFactory()
        {
            return new OfferButtonsFactory(LOBBY_FACTORY_BUTTONS_FOLDER, LOBBY_FACTORY_BUTTONS_ASSETBUNDLE);
        }

        public OfferButton CreateButton(OfferModel offerModel, Transform parent)
        {
            // Null comes back when the prefab cannot be loaded or lacks the component, and
            // LoadButton logs which of these failed.
            OfferButton buttonPrefab = LoadButton(offerModel.buttonName);

            if (buttonPrefab == null)
            {
                return null;
            }

            OfferButton button = GameObject.Instantiate<OfferButton>(buttonPrefab, parent);
            // Position, rotation and scale are reset so the button sits at the parent's origin
            // whatever transform the prefab was saved with.
            button.transform.localPosition = Vector3.zero;
            button.transform.localRotation = Quaternion.identity;
            button.transform.localScale = Vector3.one;
            button.Setup(offerModel);

            return button;
        }

        private OfferButton LoadButton(string prefabName)
        {
            // For example, buttonName "Sale" in the lobby factory gives
            // Assets/_Project/Bundles/Common/OfferButtons/Sale.prefab.
            string buttonPath = buttonsFolder + "/" + prefabName + ".prefab";
            Object button = Singleton<CommonAssetBundleManager>.Instance.LoadAssetFromBundle(buttonsAssetBundle, buttonPath);

            if (button == null || (button is GameObject) == false)
            {
                DebugConsole.Log("Failed to load button " + buttonPath + " from bundle " + buttonsAssetBundle, LogType.Error);
                return null;
            }

            OfferButton result = (button as GameObject).GetComponent(typeof(OfferButton)) as OfferButton;

            if (result == null)
            {
                DebugConsole.Log("Loaded prefab doesnt have OfferButton component " + buttonPath + " from bundle " + buttonsAssetBundle, LogType.Error);
                return null;
            }

            return result;
        }
    }
}
