/*
 * Drives the preloader screen: a timed progress bar, the version label, the play buttons and the
 * move to the next scene. Start launches LoadingTimer, which moves the bar toward 0.99 and shows
 * the buttons once onSuccessLoading has set successLoading. On success, unless fake login is on,
 * the view also waits for ModulesController's sync and then for focus groups and user data to load
 * before calling goToNextScene. The play button calls the same method, and wentToNextScene lets
 * only the first call load a scene. Analytics events mark entering the preloader, showing the
 * buttons and pressing play.
 */
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.gameModules.gameSettings;
using UnityEngine;
using System.Collections;
using System;
using Assets.modules.GEManager.geModelManager.defaultModels;
using UnityUtils.GameEventModule;

namespace Assets.Scripts.gameModules
{
    public class SimpleLoaderView : LoaderView
    {
        [SerializeField]
        protected GameSettingsModule.GameScenes nextSceneName;
        [SerializeField]
        protected UIProgressBar ProgressBar;
        [SerializeField]
        protected GameObject buttons;
        [SerializeField]
        protected GameObject loading;
        [SerializeField]
        private UILabel versionLabel;
        [SerializeField]
        protected float loadingPeriod = 1.0f;
        [SerializeField]
        protected float loadingStep = 0.01f;

        [SerializeField] private string versionLocalizationKey = "gameVersionLabel";
        
        /// <summary>
        /// Kept so that onFailedLoading can stop this exact coroutine instance.
        /// </summary>
        private IEnumerator LoadingTimerEnumerator;

        protected ModulesController _modules;
        protected bool successLoading;
        protected bool wentToNextScene;

        private AbstractGEUserDataManager UDManager
        {
            get { return (ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager).getUserDataManager(); }
        }

        protected override void Start()
        {
            wentToNextScene = false;
            LoadingTimerEnumerator = LoadingTimer();
            StartCoroutine(LoadingTimerEnumerator);

            _modules = (ModulesController)ComponentProvider.GetProviderComponent(typeof(ModulesController));

            // The localized text is used as a format string with Application.version as its only
            // argument.
            versionLabel.text = string.Format(Localization.Get(versionLocalizationKey), Application.version);

            base.Start();

            //Do on next frame after loading animation
            CoroutineRunner.Instance.WaitFewFramesAndDo(SendPreloaderEnterEvent, 1);
        }

        /// <summary>
        /// Unsubscribes first so that a later sync notification cannot start a second wait.
        /// </summary>
        private void SyncCompleted()
        {
            if (_modules != null)
            {
                _modules.SyncOperationCompleted -= SyncCompleted;
            }

            StartCoroutine(WaitForFGController());
        }

        /// <summary>
        /// Polls once per frame, first until the FocusGroupController reports loaded and then until
        /// a user data manager exists and is loaded. UDManager is fetched again on each check.
        /// </summary>
        private IEnumerator WaitForFGController()
        {
            var fgc = ComponentProvider.GetProviderComponent(typeof (FocusGroups.FocusGroupController))
                as FocusGroups.FocusGroupController;
            while (fgc.IsLoaded == false)
                yield return null;

            while (UDManager == null || UDManager.IsLoaded == false)
                yield return null;

            goToNextScene();
        }

        protected override void onFailedLoading(string errorMsg)
        {
            base.onFailedLoading(errorMsg);

            // Only the bar animation stops here, and since LoadingTimer never reaches its end, the
            // buttons stay hidden.
            StopCoroutine(LoadingTimerEnumerator);
        }

        protected override void onSuccessLoading()
        {
            base.onSuccessLoading();

            successLoading = true;

            GameSettings gameSettings = (GameSettings)ComponentProvider.GetProviderComponent(typeof(GameSettings));
            // With fbFakeLogin set, nothing subscribes to the sync, so only OnPlayButtonClicked
            // leads to the next scene.
            if (!gameSettings.fbFakeLogin)
            {
                _modules.SyncOperationCompleted += SyncCompleted;
            }
        }

        public void OnPlayButtonClicked()
        {
            goToNextScene();
        }

        /// <summary>
        /// Advances the bar by loadingStep every loadingPeriod real seconds. With the defaults 0.01
        /// and 1.0, going from 0 to 0.99 takes about 99 seconds. Once successLoading is set the
        /// period drops to 0.01, so the remaining steps finish quickly. Real-time waits keep the
        /// bar moving when timeScale is 0.
        /// </summary>
        protected virtual IEnumerator LoadingTimer()
        {
            {
                float p = ProgressBar.value;
                while (p < 0.99f)
                {
                    UpdateLoadingProgressBar(Mathf.Clamp(p, 0.0f, 0.99f));

                    if (successLoading)
                    {
                        loadingPeriod = 0.01f;
                    }

                    yield return new WaitForSecondsRealtime(loadingPeriod);

                    p += loadingStep;
                }
            }

            // The bar holds at 0.99 until loading has succeeded; only then are the buttons shown
            // and the bar filled.
            while (!successLoading)
            {
                yield return null;
            }

            buttons.SetActive(true);
            SendPreloaderButtonsShowEvent();

            UpdateLoadingProgressBar(1f);

            // The loading object is hidden one frame after the bar is set to 1.
            yield return null;
            loading.SetActive(false);
        }

        /// <summary>
        /// Never lowers the bar, so any value below the current one is ignored.
        /// </summary>
        protected void UpdateLoadingProgressBar(float p)
        {
            if (ProgressBar.value > p) return;
            ProgressBar.value = p;
        }

        protected virtual void goToNextScene()
        {
            // Keeps the sync path and the play button from both loading the scene.
            if (wentToNextScene) return;
            wentToNextScene = true;
            SendStartLobbyEvent();
            SceneLoader.SceneLoaderManager manager = (SceneLoader.SceneLoaderManager)ComponentProvider.GetProviderComponent(typeof(SceneLoader.SceneLoaderManager));
            string sceneName = GameSettingsModule.SceneGameSettings.Instance[nextSceneName];
   
            manager.loadScene(sceneName);
        }

        /// <summary>
        /// Builds a "PickLevel" design event carrying the level's episode name and level name.
        /// </summary>
        protected void SendLevelStartEvent(LvlModel lvl)
        {
            GameEventManager gem = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            DesignEventArgs dArgs = new DesignEventArgs("PickLevel", lvl.Episode.Name, lvl.Name);
            gem.Notify(gem.RegisterGameEvent("INITME"), dArgs);
        }
        
        private void SendPreloaderEnterEvent()
        {
            GameEventManager gameEventManager =
                (GameEventManager) ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            GameEventsArgs gameEventsArgs =
                new GameEventsArgs();
            gameEventsArgs.SetArg("Category", "Scene");
            gameEventsArgs.SetArg("sceneName", "Preloader");
            gameEventsArgs.SetArg("Result", "Enter");
            gameEventsArgs.SetArg("BenchParrots", (PerformanceEstimater.GetLevel()).ToString());
            gameEventManager.Notify(gameEventManager.RegisterGameEvent("Preloader.Enter"),
                gameEventsArgs);
        }

        protected void SendStartLobbyEvent()
        {
            GameEventManager gameEventManager =
                (GameEventManager) ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            GameEventsArgs gameEventsArgs =
                new GameEventsArgs();
            gameEventsArgs.SetArg("Category", "Scene");
            gameEventsArgs.SetArg("sceneName", "Preloader");
            gameEventsArgs.SetArg("Result", "Start");
            gameEventManager.Notify(gameEventManager.RegisterGameEvent("Preloader.Buttons.Play"),
                gameEventsArgs);
        }
        
        protected void SendPreloaderButtonsShowEvent()
        {
            GameEventManager gameEventManager =
                (GameEventManager) ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            GameEventsArgs gameEventsArgs =
                new GameEventsArgs();
            gameEventsArgs.SetArg("Category", "Scene");
            gameEventsArgs.SetArg("sceneName", "Preloader");
            gameEventsArgs.SetArg("Result", "ButtonsShow");
            gameEventManager.Notify(gameEventManager.RegisterGameEvent("Preloader.Buttons.Show"),
                gameEventsArgs);
        }

        /// <summary>
        /// Reports a login under the current cart name, with the upper-cased network tag and
        /// "Success" or "Fail".
        /// </summary>
        private void SendLoginEvent(bool result)
        {
            global::SocialClientModule.ISocialNetworkService socialNetwork = (global::SocialClientModule.ISocialNetworkService)ComponentProvider.GetProviderComponent(typeof(global::SocialClientModule.ISocialNetworkService));
            GameEventManager gameEventManager = (GameEventManager) ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            DesignEventArgs gameEventsArgs = new DesignEventArgs(UniversalAnalytics.GameAnalyticsConstants.BusinessEvents.GetCurrentCart(), socialNetwork.SocialNetworkTag.ToUpper(), result? "Success": "Fail");
            gameEventManager.Notify(gameEventManager.RegisterGameEvent("Social.Login"), gameEventsArgs);
        }

        /// <summary>
        /// Removes the sync handler so that it is not called on a destroyed view.
        /// </summary>
        void OnDestroy()
        {
            if (_modules != null)
            {
                _modules.SyncOperationCompleted -= SyncCompleted;
            }
        }
    }
}
