/*
 * Starts an automatic login when the network is verified and the active scene is the lobby or the
 * preloader. Init resolves the verifier, settings and modules controller, hooks network status
 * changes and seeds the network flag. Start hooks active-scene changes. A login attempt then runs
 * on a switch to NetVerified, on each scene change unless the application is quitting, or when
 * TryStartLogin is called directly.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.gameModules.gameSettings;
using SocialClientModule;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.scripts.gameModules
{
    public class SessionEstablisher : MonoBehaviour
    {
        private ISocialNetworkService _social;
        private InternetReachabilityVerifier _verifier;
        private GameSettings _gameSettings;
        private ModulesController _modulesController;
        /// <summary>
        /// Mirrors the verifier: it is true only while the last known status is NetVerified.
        /// </summary>
        private bool _haveNetwork;
        private bool isQuitting;

        public void Init()
        {
            _verifier = Singleton<InternetReachabilityVerifier>.Instance;
            _gameSettings = ComponentProvider.GetProviderComponent(typeof(GameSettings)) as GameSettings;

            _verifier.statusChangedDelegate += OnNetworkStatusChanged;
            _modulesController = (ModulesController)ComponentProvider.GetProviderComponent(typeof(ModulesController));

            // Seeds the flag from the current status, so a login can be attempted before any
            // status change arrives.
            _haveNetwork = _verifier.status == InternetReachabilityVerifier.Status.NetVerified;
        }

        void Start()
        {
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
        }

        void OnApplicationQuit()
        {
            isQuitting = true;
        }

        void OnNetworkStatusChanged(InternetReachabilityVerifier.Status newStatus)
        {
            switch (newStatus)
            {
                case InternetReachabilityVerifier.Status.NetVerified:
                    _haveNetwork = true;
                    TryStartLogin();
                    break;
                default:
                    // Every status other than NetVerified clears the flag, which blocks later
                    // attempts.
                    _haveNetwork = false;
                    break;
            }
        }

        /// <summary>
        /// Returns the result of Login only when every check passes; it returns false when there is
        /// no network, another scene is active, fake login is off, the user is already logged in or
        /// the controller is locked.
        /// </summary>
        public bool TryStartLogin()
        {
            if (!_haveNetwork)
            {
                return false;
            }

            string sceneName = SceneManager.GetActiveScene().name;
            if (sceneName != GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.Lobby]
                && sceneName != GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.Preloader])
            {
                return false;
            }

            // The social service is resolved anew on each attempt rather than once in Init.
            _social = (ISocialNetworkService)ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));

            if (_gameSettings.fbFakeLogin && !_social.IsLogIn && !_modulesController.isLocked)
            {
                DebugConsole.Log("Automatic login start");
                return _modulesController.Login(true, string.Empty);
            }

            return false;
        }

        void OnActiveSceneChanged(Scene scene, Scene another)
        {
            // Set in OnApplicationQuit, so scene changes that happen during shutdown start no
            // login.
            if (isQuitting)
            {
                return;
            }
            TryStartLogin();
        }

        void OnDestroy()
        {
            // Removes the handler from the static scene event so this destroyed object is no
            // longer called.
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        }
    }
}
