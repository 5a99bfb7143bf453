/*
 * Boots the editor's data loading and then opens a chosen scene. Start registers a model factory
 * provider and starts loading the bundles listed as immortal by the common bundle manager.
 * RunLoading configures geManager, subscribes to its loading events and begins the load. A
 * complete or failed event shows the result in logsLabel, clears the busy flag and tells the
 * optional callback; only a complete load goes on to adjust game settings and load the scene named
 * in sceneNamePopupList.
 */
using System;
using AssetBundles;
using Assets.Modules.utils.FileUtils;
using Assets.Modules.utils.singletone;
using Assets.scripts.gameModules.gameSettings;
using Assets.scripts.inGame;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.modules.Sounds;
using GEM;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.scripts.Match3Editor.Loader
{
    public class EditorLoader : MonoBehaviour
    {
        private const string SERVER_TO_MOBILE_SCENE = "ServerToMobile";

        [SerializeField] private EditorGEManager geManager;
        [SerializeField] private UIPopupList sceneNamePopupList;
        [SerializeField] private UILabel logsLabel;

        [SerializeField] private MusicController musicController = new MusicController();
        
        [Header("Crash Reporter")]
        [SerializeField] private string accessToken = "YOUR_CRASH_REPORTER_ACCESS_TOKEN";
        [SerializeField] private string codeVersion = "1.0";
        
        /// <summary>
        /// Set by RunLoading and cleared by the complete/failed handler; while it is true, further
        /// RunLoading calls return early.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// Only the most recent callback is kept.
        /// </summary>
        private Action<AbstractGEManager.LoadingEventArgs.LoadingState> loadingCallback;
        
        /// <summary>
        /// Casts geManager's model manager; the cast throws InvalidCastException if the manager is
        /// of another type.
        /// </summary>
        private EditorJBGEModelManager modelManager
        {
            get { return (EditorJBGEModelManager) geManager.getModelManager(); }
        }
        
        private void Start()
        {
            // Registered in Start, so it is in place before any RunLoading call reaches geManager.
            ComponentProvider.RegisterComponent(typeof(ModelFactoryProvider), CreateModelFactoryProvider());

            AssetBundleLoader bundleLoader = new AssetBundleLoader(
                Singleton<CommonAssetBundleManager>.
                    Instance.immortalBundles, OnBundlesLoaded);
            bundleLoader.Load();
        }

        private void OnBundlesLoaded()
        {
        }
        
        public void RunLoading(Action<AbstractGEManager.LoadingEventArgs.LoadingState> loadingCallback = null)
        {
            // The callback is stored before the busy check, so a call made during a load starts no
            // second load but does replace the callback the running load will report to.
            this.loadingCallback = loadingCallback;
            
            if (isLoading) return;
                        
            logsLabel.text = "loading...";

            new CrashReporterNS.EditorCrashReporter();
            
            isLoading = true;
            LobbyToInGamePasser.getInstance().IsEditor = true;

            // Full models are requested only when the chosen scene is ServerToMobile; any other
            // scene name gives false.
            geManager.apiSettings.loadFullModels = sceneNamePopupList.value == SERVER_TO_MOBILE_SCENE;
                        
            geManager.init();

            // The handler is removed before it is added, so it stays subscribed once however
            // many loads are run.
            geManager.loadingEventHandler -= onGEManagerLoadingEvent;
            geManager.loadingEventHandler += onGEManagerLoadingEvent;

            geManager.beginLoad();
            
            // The model manager is registered once under the EditorJBGEModelManager type, so views
            // such as EpisodeView can fetch it from ComponentProvider; repeated loads keep the
            // first registration.
            if (ComponentProvider.GetProviderComponent(typeof(EditorJBGEModelManager)) == null)
            {
                ComponentProvider.RegisterComponent(typeof(EditorJBGEModelManager), geManager.getModelManager());
            }
        }


        private void onGEManagerLoadingEvent(object sender, AbstractGEManager.LoadingEventArgs eArgs)
        {
            // Intermediate states are ignored; only these two end the load.
            if (eArgs.state == AbstractGEManager.LoadingEventArgs.LoadingState.complete ||
                eArgs.state == AbstractGEManager.LoadingEventArgs.LoadingState.failed)
            {
                var message = $"loading complete! result: {eArgs.state}";
                DebugConsole.Log(message);
                logsLabel.text = message;
                isLoading = false;

                if (eArgs.state == AbstractGEManager.LoadingEventArgs.LoadingState.complete)
                {
                    LoadNextScene();
                }

                // The callback receives failed as well as complete, so callers must check the
                // state.
                if (loadingCallback != null)
                {
                    loadingCallback(eArgs.state);
                }
            }
        }

        private void LoadNextScene()
        {
            // The cast assumes GameSettings is registered in ComponentProvider by the time the
            // load completes.
            GameSettings gameSettings = (GameSettings) ComponentProvider.GetProviderComponent(typeof(GameSettings));
            musicController.Init(gameSettings);
            gameSettings.init();
            // After init, music, sound and vibration are all switched off before the scene loads.
            gameSettings.music = false;
            gameSettings.sound = false;
            gameSettings.vibration = false;
            SceneManager.LoadScene(sceneNamePopupList.value);
        }

        /// <summary>
        /// Subclasses can override this to register other factories; the base version maps only
        /// ProductModel to ProductModelFactory.
        /// </summary>
        protected virtual ModelFactoryProvider CreateModelFactoryProvider()
        {
            ModelFactoryProvider factoryProvider = new ModelFactoryProvider();
            factoryProvider.AddFactory(typeof(ProductModel), new ProductModelFactory());

            return factoryProvider;
        }
    }
}
