/*
 * Adapter from IAdvertisementProvider to the Unity Ads Advertisement API. The most recently
 * awakened instance is exposed through GetInstance, and Start marks its root object
 * DontDestroyOnLoad so it survives scene loads. Rewarded ads use the fixed "rewardedVideo"
 * placement and map ShowResult to AdsResult for the caller. The other show methods return the
 * caller nothing and show nothing when no ad is ready or one is already showing.
 */
using UnityEngine;
using UnityEngine.Advertisements;

namespace UniversalAnalytics
{
    public class UnityAdsProvider : MonoBehaviour, IAdvertisementProvider
    {
        /// <summary>
        /// Assigned in Awake, so it is null until an instance has awakened. A later instance
        /// replaces an earlier one.
        /// </summary>
        private static UnityAdsProvider _self;

        //It should correspond to the type of banner you create in UnityAds | Pursuit Mode > Rewarded Video
        private const string _location = "rewardedVideo";

        public static UnityAdsProvider GetInstance()
        {
            return _self;
        }

        public virtual void ShowRewardedAds(System.Action<AdsResult> callback)
        {
            // When not ready, the callback runs synchronously with Failed. The callback must be
            // non-null.
            if (!IsRewardedAdsReady())
            {
                callback(AdsResult.Failed);
                return;
            }
            ShowOptions options = new ShowOptions
            {
                resultCallback = result =>
                {
                    // Any ShowResult outside the three cases leaves the callback uncalled.
                    switch (result)
                    {
                        case ShowResult.Failed:
                            {
                                DebugConsole.Log("Ads failed");
                                callback(AdsResult.Failed);
                                break;
                            }
                        case ShowResult.Finished:
                            {
                                DebugConsole.Log("Ads Finished");
                                callback(AdsResult.Finished);
                                break;
                            }
                        case ShowResult.Skipped:
                            {
                                DebugConsole.Log("Ads Skipped");
                                callback(AdsResult.Skipped);
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            };
            Advertisement.Show(_location, options);
        }

        public bool IsRewardedAdsReady()
        {
            return IsAdsReady(_location);
        }

        public bool IsShowing { get { return Advertisement.isShowing; } }

        public virtual void ShowAds(string location = null)
        {
            if (!Advertisement.IsReady() || Advertisement.isShowing)
            {
                return;
            }
            Advertisement.Show(location);
        }

        public virtual void ShowVideoAds()
        {
            if (IsAdsReady())
            {
                Advertisement.Show();
            }
        }

        public void ShowMoreApps()
        {
        }

        /// <summary>
        /// Needs both a ready placement and no ad currently showing. A null location asks about the
        /// default placement.
        /// </summary>
        public bool IsAdsReady(string location = null)
        {
            return Advertisement.IsReady(location) && !Advertisement.isShowing;
        }

        private void Awake()
        {
            _self = this;
        }

        void Start()
        {
            // The root object is kept, so the whole hierarchy above this component persists across
            // scene loads.
            DontDestroyOnLoad(transform.root.gameObject);
        }
    }
}
