/*
 * Sends game analytics to the Facebook SDK as app events and purchases. Initialize subscribes to
 * scene loads and focus-group changes. On the first lobby load and on each focus-group change, a
 * coroutine waits for the Facebook proxy and the user profile, then logs the player's focus group.
 * Track and TrackPurchase hand their work to coroutines that wait for initialization, so early
 * calls are delayed rather than dropped. Track turns generic events into standard events for
 * tutorial completion, day-one retention (guarded by a PlayerPrefs flag) and level completion.
 */
namespace UniversalAnalytics
{
    using Facebook.Unity;
    using FocusGroups;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using Assets.Modules.utils;
    using Assets.scripts.Controllers.UserProfileControllers;
    using SceneLoader;
    using Assets.Modules.utils.singletone;
    using GameSettings = GameSettingsModule.SceneGameSettings;
    using GameScenes = GameSettingsModule.GameScenes;
    using SocialClientModule;

    /// <summary>
    /// FacebookSDK Analytics tracker.
    /// Sec. 9 of https://developers.facebook.com/policy/#buildlocalspecificapps is considered here
    /// </summary>
    public class FBAnalyticsTracker : BaseAnalyticsTracker
    {
        /// <summary>
        /// The logged purchase value is the parsed price times this; for example 10.00 becomes
        /// 7.00.
        /// </summary>
        public const float STORE_COMISSION = 0.7f;
        /// <summary>
        /// PlayerPrefs key written after the day-one retention event is logged; while it exists,
        /// that event is not sent again.
        /// </summary>
        private const string RET1_PREFS_KEY = "FB.ret1.sent";

        /// <summary>
        /// Resolved through ComponentProvider on every access; each coroutine reads it once and
        /// keeps that reference while waiting.
        /// </summary>
        private FacebookProxy FacebookProxy { get { return ComponentProvider.GetProviderComponent(typeof(FacebookProxy)) as FacebookProxy; } }

        public override Analytics TypeAnalytics
        {
            get { return Analytics.Facebook; }
        }

        public override void Initialize()
        {
            SceneLoaderManager sceneLoaderManager = ComponentProvider.GetProviderComponent(typeof(SceneLoaderManager)) as SceneLoaderManager;
            sceneLoaderManager.SceneLoaded += OnSceneLoaded;

            FocusGroupController controller = ComponentProvider.GetProviderComponent(typeof(FocusGroupController)) as FocusGroupController;
            controller.FocusGroupChanged += OnFGChanged;
        }

        void OnFGChanged()
        {
            StartCoroutine(DoTrackFG());
        }

        private void OnSceneLoaded()
        {
            string sceneName = SceneManager.GetActiveScene().name;
            if (sceneName == GameSettings.Instance[GameScenes.Lobby])
            {
                SceneLoaderManager sceneLoaderManager = ComponentProvider.GetProviderComponent(typeof(SceneLoaderManager)) as SceneLoaderManager;
                // Unsubscribed on the first lobby load, so later lobby loads do not log the focus
                // group again; focus-group changes still do.
                sceneLoaderManager.SceneLoaded -= OnSceneLoaded;
                StartCoroutine(DoTrackFG());
            }
        }

        IEnumerator DoTrackFG()
        {
            FacebookProxy proxy = FacebookProxy;
            // Polls once per frame with no time limit; the event is logged only once both the
            // proxy and the profile are ready.
            while (!proxy.IsInitialized)
            {
                yield return null;
            }
            while (!Singleton<UserProfileController>.Instance.UserProfile.ModelLoaded)
            {
                yield return null;
            }
            // The event name is "fg" followed by the profile's FocusGroupId, for example "fg3" for
            // group 3.
            FB.LogAppEvent("fg" + Singleton<UserProfileController>.Instance.UserProfile.FocusGroupId);
        }

        public override void Track(string eventName, Dictionary<string, string> paramObjects, int optionalValue = 0)
        {
            // The coroutine runs on CoroutineRunner.ImmortalInstance rather than on this
            // component.
            CoroutineRunner.ImmortalInstance.StartCoroutine(DoTrack(eventName, paramObjects, optionalValue));
        }

        /// <summary>
        /// Tracking in FB analytics
        /// </summary>
        public IEnumerator DoTrack(string eventName, Dictionary<string, string> paramObjects, int optionalValue = 0)
        {
            FacebookProxy proxy = FacebookProxy;
            while (!proxy.IsInitialized)
            {
                yield return null;
            }

            // The three checks are independent, so one tracked event can produce up to three
            // Facebook events.
            if (CheckTutorialCompletion(eventName, paramObjects))
            {
                FB.LogAppEvent("fb_mobile_tutorial_completion");
            }
            // CheckRetentionDayN(1) can hold on many calls; the PlayerPrefs flag limits the
            // achievement to a single send.
            if (CheckRetentionDayN(1)
                && !PlayerPrefs.HasKey(RET1_PREFS_KEY))
            {
                FB.LogAppEvent("fb_mobile_achievement_unlocked", null, new Dictionary<string, object> { { "fb_description", "retention_day1" } });
                PlayerPrefs.SetInt(RET1_PREFS_KEY, 1);
            }

            int levelNumber = -1;
            // When this check passes, paramObjects must contain lvlTitle, or the dictionary
            // indexer throws KeyNotFoundException.
            if (CheckLevelCompletion(eventName, paramObjects, out levelNumber))
            {
                FB.LogAppEvent("fb_mobile_level_achieved", null, new Dictionary<string, object>()
                {
                    { "fb_level", paramObjects["lvlTitle"] }
                }
                );
            }
        }

        /// <summary>
        /// Track purchase in FB analytics.
        /// Reports them to Facebook only if less than a week already passed
        /// </summary>
        public override void TrackPurchase(Dictionary<string, string> parameters)
        {
            CoroutineRunner.ImmortalInstance.StartCoroutine(DoTrackPurchase(parameters));
        }

        public IEnumerator DoTrackPurchase(Dictionary<string, string> parameters)
        {
            FacebookProxy proxy = FacebookProxy;
            while (!proxy.IsInitialized)
            {
                yield return null;
            }
            // Waits for the controller, then for its profile model, before the install-age check.
            while (!Singleton<UserProfileController>.Instance.IsInitialized)
            {
                yield return null;
            }
            var profile = Singleton<UserProfileController>.Instance.UserProfile;
            while (!profile.ModelLoaded)
            {
                yield return null;
            }
            if (SecondsFromInstall() > 604800) // 7 * 24 * 60 * 60
            {
                yield break;
            }
            float val;
            // Both the realPriceValue and realPriceCurrency keys are required. A price that
            // float.TryParse rejects ends the coroutine without logging.
            if (!float.TryParse(parameters["realPriceValue"], out val))
            {
                yield break;
            }
            FB.LogPurchase(val * STORE_COMISSION, parameters["realPriceCurrency"]);
        }
    }
}
