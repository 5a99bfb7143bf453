/*
 * Drives one transition to a target scene through an intermediate scene named tmp, announcing each
 * stage through events that loader components and factories listen to. Init stores the target and
 * previous scene names and either starts loading at once or leaves that to a later LoadScene call.
 * The loading coroutine locks rotation, closes popups, loads tmp, optionally waits for server
 * sync, then loads the target. Once the target is active and IsHold is clear,
 * SceneLoadingCompleted is raised and rotation is unlocked. The object survives both loads and is
 * removed only through the Destroyed event.
 */
using System.Collections;
using System;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityEngine.SceneManagement;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.DeviceStatus;
using UnityUtils.GameEventModule;
using UniversalAnalytics;
using Assets.modules.Toast;

namespace SceneLoader
{
    public class SceneLoader : MonoBehaviour
    {
        public event Action<SceneLoader> Inited;
        public event Action<SceneLoader> SceneLoadingBegan;
        public event Action<SceneLoader> TmpSceneLoadingBegan;
        public event Action<SceneLoader> TmpSceneLoaded;
        public event Action<SceneLoader> SceneLoadingCompleted;
        public event Action<SceneLoader> Destroyed;

        public string SceneName { get; private set; }
        public string PrevSceneName { get; private set; }
        public bool IsShowHint { get; private set; }
        public bool IsHold { get; set; }
        public bool WaitForSync { get; private set; }

        /// <summary>
        /// When true, Init immediately calls LoadScene.
        /// </summary>
        [SerializeField] private bool loadSceneAfterInit = false;
        /// <summary>
        /// When true, the loader raises Destroyed itself after loading completes.
        /// </summary>
        [SerializeField] private bool destroyAfterLoadScene;

        /// <summary>
        /// Seconds of unscaled time before the first and second sync warnings are shown.
        /// </summary>
        private const float LONG_SYNC_WARNING_TIME = 15f;
        private const float TOO_LONG_SYNC_WARNING_TIME = 40f;

        /// <summary>
        /// Sends the analytics event first, then raises Inited after the scene names are set, so
        /// listeners can read them.
        /// </summary>
        public void Init(string sceneName, bool isShowHint, bool waitForSync)
        {
            SendLoaderAppearedEvent();

            SceneName = sceneName;
            PrevSceneName = SceneManager.GetActiveScene().name;
            WaitForSync = waitForSync;
            IsShowHint = isShowHint;

            if (Inited != null)
                Inited(this);

            if (loadSceneAfterInit)
                LoadScene();
        }

        public void LoadScene()
        {
            if (SceneLoadingBegan != null)
                SceneLoadingBegan(this);

            StartCoroutine(_LoadScene());
        }

        /// <summary>
        /// Only raises Destroyed; the creating factory's handler removes the GameObject, so without
        /// a subscriber nothing is destroyed.
        /// </summary>
        public void Destroy()
        {
            if (Destroyed != null)
                Destroyed(this);
        }

        private void Awake()
        {
            IsHold = false;
            // The loader must outlive both the tmp scene load and the target scene load.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Unity passes the replaced scene and the newly active one; only the second is checked.
        /// </summary>
        private void OnActiveSceneChanged(Scene scene, Scene another)
        {
            if ("tmp" == another.name)
            {
                // Не реагируем на промежуточную сцену
                return;
            }

            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            StartCoroutine(_OnLevelWasLoaded());
        }

        /// <summary>
        /// Waits one frame after activation, then for as long as outside code keeps IsHold set, so
        /// callers can keep the loading screen up.
        /// </summary>
        private IEnumerator _OnLevelWasLoaded()
        {
            yield return null;

            while (IsHold)
                yield return null;

            if (SceneLoadingCompleted != null)
                SceneLoadingCompleted(this);

            DebugConsole.Log("OnLevelWasLoaded (SceneLoader)");

            // Does nothing when DeviceStatus forbade rotation in Init.
            DeviceStatus.Instance.UnlockRotation();
            if (destroyAfterLoadScene)
                Destroy();
        }

        /// <summary>
        /// Virtual so subclasses can replace how the target and tmp scenes are loaded; the base
        /// versions use a single-mode asynchronous load.
        /// </summary>
        protected virtual IEnumerator GetSceneLoadOperation()
        {
            yield return SceneManager.LoadSceneAsync(SceneName);
        }

        protected virtual IEnumerator GetTMPSceneLoadOperation()
        {
            if (TmpSceneLoadingBegan != null)
                TmpSceneLoadingBegan(this);
            yield return SceneManager.LoadSceneAsync("tmp");
        }

        IEnumerator _LoadScene()
        {
            DeviceStatus.Instance.LockRotation();

            Singleton<PopupManager>.Instance.ClosePopups();

            yield return null;

            // Low priority reduces the background loading thread's priority during the
            // asynchronous loads.
            Application.backgroundLoadingPriority = ThreadPriority.Low;

            // Subscribed before tmp loads so the later switch to the target is caught; tmp's own
            // activation is filtered out in the handler.
            SceneManager.activeSceneChanged += OnActiveSceneChanged;

            yield return StartCoroutine(GetTMPSceneLoadOperation());

            if (TmpSceneLoaded != null)
                TmpSceneLoaded(this);

            // The target load starts only after sync finishes or the sync wait gives up.
            if (WaitForSync)
                yield return StartCoroutine(WaitingForSyncCoroutine());

            yield return StartCoroutine(GetSceneLoadOperation());
        }

        /// <summary>
        /// Removes the handler in case the loader is destroyed before the target scene became
        /// active.
        /// </summary>
        void OnDestroy()
        {
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        }
        
        /// <summary>
        /// Reports a Loader.Show design event through the GameEventManager found via
        /// ComponentProvider.
        /// </summary>
        private void SendLoaderAppearedEvent()
        {
            var geManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            DesignEventArgs args = new DesignEventArgs(GameAnalyticsConstants.BusinessEvents.GetCurrentCart(), "Loader", "Show", null);
            geManager.Notify(geManager.RegisterGameEvent("Loader.Show"), args, false);
        }

        /// <summary>
        /// Polls the user data manager each frame while a server sync runs. Each warning appears
        /// once: at 15 s with no message, and at 40 s with a slow-loading text. The counter uses
        /// unscaled time, so it keeps counting when timeScale is zero. If either manager is
        /// missing, the wait ends at once and loading continues. The warning is stopped when the
        /// loop exits.
        /// </summary>
        private IEnumerator WaitingForSyncCoroutine()
        {
            AbstractGEManager geManager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;

            if (geManager == null)
            {
                DebugConsole.Log("Failed to get geManager", LogType.Error, true);
                yield break;
            }

            AbstractGEUserDataManager udManager = geManager.getUserDataManager();

            if (udManager == null)
            {
                DebugConsole.Log("Failed to get udManager", LogType.Error, true);
                yield break;
            }

            float currentSyncTime = 0f;
            bool longSyncWarningShown = false;
            bool tooLongSyncWarningShown = false;

            while (udManager.IsServerSyncInProgress)
            {
                if (!longSyncWarningShown && currentSyncTime >= LONG_SYNC_WARNING_TIME) 
                {
                    udManager.ShowSyncWarning(null);
                    longSyncWarningShown = true;
                }
                if (!tooLongSyncWarningShown && currentSyncTime >= TOO_LONG_SYNC_WARNING_TIME) 
                {
                    udManager.ShowSyncWarning("Loading is slow, check internet connection");
                    tooLongSyncWarningShown = true;
                }

                yield return null;
                currentSyncTime += Time.unscaledDeltaTime;

                if (udManager == null)
                {
                    DebugConsole.Log("udManager is null", LogType.Error, true);
                    break;
                }
            }
            
            if (udManager != null)
            {
                udManager.StopSyncWarning();
            }
        }
    }
}
