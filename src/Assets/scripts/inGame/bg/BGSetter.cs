/*
 * Picks the in-game background prefab for a level and shows it under this object's transform.
 * updateBg asks the current background to refresh itself when the level names the same asset as
 * last time. Otherwise it loads a new prefab through CommonAssetBundleManager, falling back to
 * DefaultBgResource, swaps it in and drops the old one. GetBGAssetName builds the resource path
 * from the folder, prefix, orientation and random settings. In both paths bgSettedEventHandler is
 * raised once the background is ready.
 */
using System;
using AssetBundles;
using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = System.Random;

namespace Assets.scripts.inGame.bg {
    public class BGSetter : MonoBehaviour {
        [TextArea]
        public  string Description =
            "(FIXME)сделать это поле неизменяемым(кастомный едитор?)\r\nимена префабов должны быть следующего вида:\r\nрандомные: <SubProjectPrefix><int>\r\nконкретные: <SubProjectPrefix><bgAssetName(который приходит из StartScenario)>\r\nбонусные: <SubProjectPrefix><bgAssetName(в этом случае фон должен содержать BonusBackgroundResourceName)>";
        public bool DifferentBGSForLandscape = false;

        public string SubProjectPrefix = "jb_";

        public string Backgrounds = "inGameBackgrounds/";
        public string LandscapeBackgrounds = "inGameLandscapeBackgrounds/";
        public string BonusBackgroundResourceName = "fish";

        public string DefaultBgResource = "ingame_bg";

        public bool RandomBG = true;
        /// <summary>
        /// Number of random variants; Range's upper bound is exclusive, so BGSCount + 1 yields
        /// suffixes 1 to BGSCount.
        /// </summary>
        public int BGSCount = 3;

        /// <summary>
        /// Name requested by the last successful swap; updateBg compares against it to decide
        /// whether to reuse the current background.
        /// </summary>
        private string       currentBgAssetName;
        private AbstractInGameBg currentBg;

        private DeviceStatus      _deviceStatus;

        protected LvlModel lvlModel;

        public event Action bgSettedEventHandler;

        public void updateBg(LvlModel lvl) {
            lvlModel = lvl;

            var bgAssetName = lvl.BackgroundAssetName;

            if (currentBg != null && !string.IsNullOrEmpty(currentBgAssetName) && bgAssetName.Equals(currentBgAssetName)) {
                // In the reuse path the outer event waits for the background's own event instead
                // of firing now; onBgSettedEvent removes this handler again, so repeated updates
                // don't stack subscriptions.
                currentBg.bgSettedEventHandler += onBgSettedEvent;
                currentBg.update();
            } else {

                var bgAsset = getAsset(bgAssetName);

                if (bgAsset == null) {
                    bgAsset = getAsset(DefaultBgResource);
                }

                if (bgAsset != null) {
                    var bgGameObj = (GameObject) Instantiate(bgAsset);

                    if (bgGameObj != null) {
                        var bg = bgGameObj.GetComponent<AbstractInGameBg>();
                        if (bg != null) {
                            bg.transform.parent        = transform;
                            bg.transform.position      = Vector3.zero;
                            bg.transform.localScale    = Vector3.one;
                            // The old background is removed only after the new one proves to have
                            // an AbstractInGameBg, so a failed load keeps the previous background
                            // on screen. The requested name is stored even when the default prefab
                            // was loaded instead.
                            removeCurrentBg();
                            currentBg = bg;
                            currentBgAssetName = bgAssetName;
                        }
                        else {
                            Debug.LogWarning(string.Format("bgGameObj.GetComponent<AbstractInGameBg>() == null! bgAssetName:{0}", bgAssetName), this);
                            Destroy(bgGameObj);
                        }
                    }
                    else {
                        Debug.LogWarning(string.Format("Instantiate(bgAsset) == null! bgAssetName:{0}", bgAssetName), this);
                    }
                }

                // Raised even when no prefab could be loaded, so listeners are not left waiting.
                onBgSetted();
            }
        }

        private void removeCurrentBg() {
            if (currentBg != null) {
                Destroy(currentBg.gameObject);
                currentBg = null;
            }
            currentBgAssetName = null;
        }

        private Object getAsset(string bgAssetName) {
            string resourceName = GetBGAssetName(bgAssetName);
            var asset           = CommonAssetBundleManager.Instance.LoadResource(resourceName + ".prefab");

            if (asset == null) {
                DebugConsole.Log("asset " + resourceName + " not found!", LogType.Warning, false);
            }

            return asset;
        }

        /// <summary>
        /// Example with the defaults: a bonus name such as "fish2" gives
        /// "inGameBackgrounds/jb_fish2", and "ingame_bg" gives "inGameBackgrounds/jb_ingame_bg".
        /// Any other name with RandomBG on gives "inGameBackgrounds/jb_1" to "jb_3", ignoring the
        /// name itself. Bonus and default paths never use the landscape folder.
        /// </summary>
        protected virtual string GetBGAssetName(string bgAssetName) {
            string path = null;
            if (IsBonusBgAsset(bgAssetName)) {
                return Backgrounds + SubProjectPrefix + bgAssetName;
            }

            if (bgAssetName == DefaultBgResource) {
                return Backgrounds + SubProjectPrefix + DefaultBgResource;
            }

            if (DifferentBGSForLandscape) {
                // DeviceStatus is looked up lazily and cached; only LandscapeLeft and
                // LandscapeRight select the landscape folder, and every other orientation uses
                // Backgrounds.
                if (_deviceStatus == null) {
                    _deviceStatus = DeviceStatus.Instance;
                }

                if (_deviceStatus == null) {
                    Debug.LogError("Device status is null, bg won't switch on orientation change");
                    path = Backgrounds;
                }
                else {
                    path = _deviceStatus.Orientation == DeviceOrientation.LandscapeLeft ||
                           _deviceStatus.Orientation == DeviceOrientation.LandscapeRight
                        ? LandscapeBackgrounds
                        : Backgrounds;
                }
            }
            else {
                path = Backgrounds;
            }

            path += SubProjectPrefix;
            path += RandomBG ? UnityEngine.Random.Range(1, BGSCount + 1).ToString() : bgAssetName;

            return path;
        }

        private bool IsBonusBgAsset(string bgAssetName) {
            return bgAssetName.Contains(BonusBackgroundResourceName);
        }

        private void onBgSettedEvent(AbstractInGameBg bg) {
            bg.bgSettedEventHandler -= onBgSettedEvent;
            onBgSetted();
        }

        private void onBgSetted() {
            if (bgSettedEventHandler != null) {
                bgSettedEventHandler();
            }
        }
    }
}
