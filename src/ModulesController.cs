/*
 * Coordinates social-network login and logout, the game-server login that follows, and the server
 * data sync that ends each session operation. The public isLocked flag allows one operation at a
 * time: Login and Logout set it, the social and auth handlers ignore callbacks while it is clear,
 * and it is cleared on failure or in FinishSessionOperation. A successful social login leads to
 * authServerApi.Login and then FinishSessionOperation, which starts the sync; a server-login
 * failure goes through a social logout instead. Init must run first.
 */
using System;
using System.Collections;
using Assets.modules.ServerApi;
using Assets.modules.Toast;
using Assets.modules.utils.Json;
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.gameModules.gameSettings;
using Assets.subProjects.JewelBay.ui.popups.Resources.Popups.MessagePopup.Scripts;
using SocialClientModule;
using UnityEngine;
using UnityUtils.GameEventModule;

public class ModulesController : MonoBehaviour
{
    #region external event handlers
    public event Action StateChangeFailed;
    public event Action SocialNetworkChanged;
    public event Action<bool> SessionOperationCompleted;
    public event Action SyncOperationCompleted;
    #endregion

    private BaseGEManager                                   geManager;

    private GameSettings                                    gameSettings;

    private IAuthorizationServerApi                         authServerApi;

    /// <summary>
    /// Handle of the pending 10-second warning countdown. It is reset to null when the countdown
    /// finishes or is stopped, so the sync-completion handler only stops a live coroutine.
    /// </summary>
    private Coroutine                                       syncWarningCoroutine;

    /// <summary>
    /// Set while a login or logout is in flight. Login and Logout refuse to start while it is true,
    /// and the social and server callbacks drop events that arrive while it is false.
    /// </summary>
    public bool isLocked;

    private SocialClientSwitcher socialClientSwitcher;
    public ISocialNetworkService SocialNetworkService { get { return socialClientSwitcher; } }

    private string socialNetworkTagForGEManagerLoading;

    private bool _automaticLogin;
    /// <summary>
    /// Together with _automaticLogin, this decides what a completed social logout means. During an
    /// automatic login attempt it only releases the lock and GUI; otherwise it finishes the session
    /// operation.
    /// </summary>
    private bool _loggingIn;

    private SocialRequestController _socialRequestController;

    [SerializeField]
    string _messagePopup = "MessagePopup/jb_MessagePopup";
    
    #region Init
    /// <summary>
    /// Resolves the collaborating services through ComponentProvider and subscribes to their
    /// events; every other method relies on these fields being set.
    /// </summary>
    public void Init() {
        geManager               = ComponentProvider.GetProviderComponent(typeof(BaseGEManager))     as BaseGEManager;
        authServerApi           = ((IServerApiManager)ComponentProvider.GetProviderComponent(typeof(IServerApiManager))).GetServerApi(typeof(IAuthorizationServerApi)) as IAuthorizationServerApi;
        socialClientSwitcher   = ComponentProvider.GetProviderComponent(typeof(SocialClientSwitcher)) as SocialClientSwitcher;
        gameSettings            = ComponentProvider.GetProviderComponent(typeof(GameSettings)) as GameSettings;

        SubscribeToEvents();
    }

    /// <summary>
    /// Detaching before SubscribeToEvents runs again keeps each handler from being attached twice
    /// when the client is switched.
    /// </summary>
    void UnsubscribeFromEvents() {
        socialClientSwitcher.LoginCompleted         -= OnSocialClientManagerLoginCompletedEvent;
        socialClientSwitcher.LogoutCompleted        -= OnSocialClientManagerLogoutCompletedEvent;

        authServerApi.LoginSuccessCompletedEvent    -= OnGameServerLoginSuccessedEvent;
        authServerApi.LoginFailedCompletedEvent     -= OnGameServerLoginFailedEvent;
        authServerApi.LogoutSuccessCompletedEvent   -= OnGameServerLogoutSuccessedEvent;
    }

    void SubscribeToEvents() {
        socialClientSwitcher.LoginCompleted         += OnSocialClientManagerLoginCompletedEvent;
        socialClientSwitcher.LogoutCompleted        += OnSocialClientManagerLogoutCompletedEvent;

        authServerApi.LoginSuccessCompletedEvent    += OnGameServerLoginSuccessedEvent;
        authServerApi.LoginFailedCompletedEvent     += OnGameServerLoginFailedEvent;
        authServerApi.LogoutSuccessCompletedEvent   += OnGameServerLogoutSuccessedEvent;
    }
    #endregion

    #region login
    /// <summary>
    /// Returns false when an operation is already running or the network check has not passed; the
    /// error popup is shown only for a manual login. Otherwise it locks, then either logs in on the
    /// current client or, for a different networkTag, reinitializes the client first and logs in
    /// from OnSocialManagerInitCompleted. An empty networkTag means the current one.
    /// </summary>
    public bool Login(bool automatic = false, string networkTag = "") {
        if (isLocked) {
            Debug.LogError("Login: locked");
            return false;
        }

        if (Singleton<InternetReachabilityVerifier>.Instance.status != InternetReachabilityVerifier.Status.NetVerified) {
            if (!automatic) {
                ShowLoginErrorPopup();
            }
            return false;
        }

        // The lock is taken only after both early exits, so a rejected call leaves isLocked and
        // the GUI untouched.
        isLocked = true;
        DebugConsole.Log(String.Format("Login: automatic:{0} requiredNetworkTag:{1} currentNetworkTag:{2}"
                                        , automatic, networkTag, socialClientSwitcher.SocialNetworkTag));

        if (networkTag == String.Empty) {
            networkTag = socialClientSwitcher.SocialNetworkTag;
        }

        Singleton<PopupManager>.Instance.LockGui();

        _automaticLogin = automatic;

        if (networkTag != socialClientSwitcher.SocialNetworkTag) {
            ReInitSyncComponents(networkTag);
        } else {
            _loggingIn = true;
            SendLoginBeginEvent();
            socialClientSwitcher.LogIn();
        }
        return true;
    }

    /// <summary>
    /// Swaps in a new FacebookClientManager, re-subscribes the handlers to the switcher, then
    /// initializes it. Login continues only when InitCompleted reports back.
    /// </summary>
    void ReInitSyncComponents(string networkTag) {
        DebugConsole.Log("ReInitSyncComponents");

        UnsubscribeFromEvents();

        BaseSocialClientManager newClient;

        newClient = new FacebookClientManager(false);

        socialClientSwitcher.SwitchClient(newClient);

        SubscribeToEvents();

        // Subscribed before Init so that a result raised during the Init call itself is not
        // missed.
        socialClientSwitcher.InitCompleted += OnSocialManagerInitCompleted;
        socialClientSwitcher.Init();
    }

    /// <summary>
    /// Handles a single init result: it unsubscribes itself and raises SocialNetworkChanged either
    /// way. It then either starts the social login or fails the login with UNKNOWN.
    /// </summary>
    void OnSocialManagerInitCompleted(bool result) {
        if (!isLocked) {
            return;
        }

        socialClientSwitcher.InitCompleted -= OnSocialManagerInitCompleted;

        if (result) {
            if (SocialNetworkChanged != null) SocialNetworkChanged();

            _loggingIn = true;
            SendLoginBeginEvent();
            socialClientSwitcher.LogIn();
        } else {
            if (SocialNetworkChanged != null) SocialNetworkChanged();

            LoginOperationFailed(LoginFailReason.UNKNOWN);
        }
    }

    /// <summary>
    /// Both login notifications resolve GameEventManager on each call and pass the tag as an
    /// argument, using the literal "null" when no tag is set.
    /// </summary>
    void SendLoginBeginEvent() {
        var evtManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
        var args = new GameEventsArgs();
        args.SetArg(Events.SocialLoginBegin.Args.socialNetworkTag, socialClientSwitcher.SocialNetworkTag ?? "null");
        evtManager.Notify(evtManager.RegisterGameEvent(Events.SocialLoginBegin.name), args);
    }

    void SendLoginCompleteEvent() {
        var evtManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
        var args = new GameEventsArgs();
        args.SetArg(Events.SocialLoginComplete.Args.socialNetworkTag, socialClientSwitcher.SocialNetworkTag ?? "null");
        evtManager.Notify(evtManager.RegisterGameEvent(Events.SocialLoginComplete.name), args);
    }
    #endregion

    #region logout
    /// <summary>
    /// Returns false when an operation is running or the gameroom build flag is set. Otherwise it
    /// locks, clears _loggingIn so the logout callback finishes the session, and asks the social
    /// client to log out.
    /// </summary>
    public bool Logout() {
        if (isLocked) {
            Debug.LogWarning("Logout: locked");
            return false;
        }

        if (CustomBuildSettings.Instance.gameroom) {
            return false;
        }

        DebugConsole.Log("Logout");

        isLocked = true;

        Singleton<PopupManager>.Instance.LockGui();

        _loggingIn = false;

        socialClientSwitcher.LogOut();
        return true;
    }
    #endregion

    #region social manager events handlers
    /// <summary>
    /// Sends the login-complete notification on success and on failure alike. On success it
    /// remembers the network tag and sets fbFakeLogin before starting the game-server login; on
    /// failure it passes the social client's reason to LoginOperationFailed.
    /// </summary>
    void OnSocialClientManagerLoginCompletedEvent(bool result, LoginFailReason reason, string error) {
        DebugConsole.Log("OnSocialClientManagerLoginSuccessedEvent :: isLocked = " + isLocked);
        if (!isLocked) {
            return;
        }

        SendLoginCompleteEvent();

        if (result) {
            DebugConsole.Log("OnSocialClientManagerLoginSuccessedEvent");

            gameSettings.lastSocialNetworkTag = socialClientSwitcher.SocialNetworkTag;
            gameSettings.fbFakeLogin = true;

            authServerApi.Login();
        } else {
            DebugConsole.Log("OnSocialClientManagerLoginFailed errorMsg: " + error);
            Debug.LogWarning(string.Format("OnSocialClientManagerLoginFailed errorMsg:{0}", error));
            LoginOperationFailed(reason);
        }
    }

    /// <summary>
    /// Reached after Logout, after a server-login failure, or after a server logout. Only an
    /// automatic login in progress skips FinishSessionOperation, and then it just releases the lock
    /// and GUI.
    /// </summary>
    void OnSocialClientManagerLogoutCompletedEvent(bool result, string arg2) {
        if (!isLocked) {
            return;
        }

        DebugConsole.Log("OnSocialClientManagerLogoutSuccessedEvent");

        if (_loggingIn && _automaticLogin) {
            isLocked = false;
            Singleton<PopupManager>.Instance.UnlockGui();
            return;
        }

        if (gameSettings.fbFakeLogin) {
            gameSettings.fbFakeLogin = false;
        }

        DebugConsole.Log("gem loading... (local gems)");
        FinishSessionOperation();
    }

    /// <summary>
    /// Clears the lock before deciding, so the Logout call for a cancelled automatic login passes
    /// its lock check. That path stays silent; every other failure shows the error popup and raises
    /// StateChangeFailed and SessionOperationCompleted(false).
    /// </summary>
    void LoginOperationFailed(LoginFailReason reason) {
        isLocked = false;
        Singleton<PopupManager>.Instance.UnlockGui();

        DebugConsole.Log("Login operation failed");

        if (_automaticLogin && (LoginFailReason.USER_CANCELLED == reason)) {
            Logout();
        } else {
            ShowLoginErrorPopup();

            if (StateChangeFailed != null) StateChangeFailed();

            if (SessionOperationCompleted != null) SessionOperationCompleted(false);
        }
    }

    /// <summary>
    /// Looks up the localized title and message first, then fills the popup in the setup callback
    /// passed to OpenPopup. The popup is cast to JbMessagePopup, so the prefab at _messagePopup
    /// must carry that type.
    /// </summary>
    void ShowLoginErrorPopup()
    {
        var title = Localization.Get("ups");
        var messge = Localization.Get("login_error");
        Singleton<PopupManager>.Instance.OpenPopup(_messagePopup,
            delegate (Popup popup) {
                ((JbMessagePopup)popup).Setup(messge, title);
            });
    }

    /// <summary>
    /// Starts the warning countdown first. It then syncs at once or, when a server sync is already
    /// running, waits for that sync to finish and starts again through StartSyncLater.
    /// </summary>
    void TryStartSync() {
        syncWarningCoroutine = StartCoroutine(SyncWarningCoroutine());

        var geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        var syncManager = geManager.getUserDataManager();

        if (syncManager.IsServerSyncInProgress) {
            syncManager.ModificationsFromServerSynced += StartSyncLater;
        } else {
            StartSync();
        }
    }

    /// <summary>
    /// Unsubscribes itself so it runs once, then defers StartSync through
    /// CoroutineRunner.ImmortalInstance with a delay argument of 1.
    /// </summary>
    void StartSyncLater() {
        var geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        var syncManager = geManager.getUserDataManager();
        syncManager.ModificationsFromServerSynced -= StartSyncLater;

        CoroutineRunner.ImmortalInstance.DelayedCall(StartSync, 1);
    }

    /// <summary>
    /// Both outcome handlers are attached before the request so a result reported synchronously is
    /// still caught; OnServerModificationsSynced removes both.
    /// </summary>
    void StartSync() {
        var geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        var syncManager = geManager.getUserDataManager();

        syncManager.ModificationsSyncFailed     += OnServerModificationsSyncFailed;
        syncManager.ModificationsFromServerSynced += OnServerModificationsSynced;
        syncManager.DoModificationsSyncFromServer();
    }

    /// <summary>
    /// Common end of every sync attempt, also reached from the failure handler. It detaches both
    /// handlers and releases the GUI locked back in Login or Logout. It then cancels a pending
    /// warning countdown, calls StopSyncWarning and raises SyncOperationCompleted.
    /// </summary>
    void OnServerModificationsSynced() {
        var geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        var syncManager = geManager.getUserDataManager();
        syncManager.ModificationsFromServerSynced -= OnServerModificationsSynced;
        syncManager.ModificationsSyncFailed -= OnServerModificationsSyncFailed;

        Singleton<PopupManager>.Instance.UnlockGui();

        if (syncWarningCoroutine != null) {

            StopCoroutine(syncWarningCoroutine);
            syncWarningCoroutine = null;
        }

        syncManager.StopSyncWarning();

        if (SyncOperationCompleted != null) SyncOperationCompleted();
    }

    /// <summary>
    /// A failed sync logs the user out if still logged in, then runs the normal completion path, so
    /// SyncOperationCompleted is raised on failure too.
    /// </summary>
    void OnServerModificationsSyncFailed() {
        if(socialClientSwitcher.IsLogIn)
            Logout();

        OnServerModificationsSynced();
    }

    /// <summary>
    /// Waits ten seconds of unscaled time, so changing Time.timeScale does not stretch it, then
    /// asks the sync manager to show its warning. It is stopped earlier if the sync completes
    /// first.
    /// </summary>
    IEnumerator SyncWarningCoroutine() {
        float t = 10f;
        while (t >= 0f) {
            yield return null;
            t -= Time.unscaledDeltaTime;
        }

        var geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        var syncManager = geManager.getUserDataManager();

        syncManager.ShowSyncWarning(null);
        syncWarningCoroutine = null;
    }
    #endregion

    #region server response handlers
    /// <summary>
    /// Starts loading social requests without waiting for them. It clears cached user progress
    /// before re-initializing it, then finishes the session operation.
    /// </summary>
    void OnGameServerLoginSuccessedEvent(IAuthorizationServerApi sender, JSONNode answer) {
        if (!isLocked) {
            return;
        }

        {
            _socialRequestController = (SocialRequestController) ComponentProvider.GetProviderComponent(typeof(SocialRequestController));
            _socialRequestController.Init();
            _socialRequestController.RequestsLoaded += OnSocialRequestControllerRequestsLoaded;
            _socialRequestController.LoadRequests();
        }

        UserProgressController progressController = (UserProgressController)ComponentProvider.GetProviderComponent(typeof(UserProgressController));
        progressController.ClearCaches();
        progressController.Init();
        FinishSessionOperation();
    }

    /// <summary>
    /// One-shot handler: a failed request load is only logged and does not affect the login result.
    /// </summary>
    void OnSocialRequestControllerRequestsLoaded(bool result) {
        _socialRequestController.RequestsLoaded -= OnSocialRequestControllerRequestsLoaded;

        if (!result)
            DebugConsole.Log("Unable to load social requests");
    }

    /// <summary>
    /// Releases the lock and starts sync, while the GUI stays locked until sync completes.
    /// SessionOperationCompleted(true) is raised once sync has started, also at the end of a
    /// logout.
    /// </summary>
    void FinishSessionOperation() {
        isLocked = false;

        TryStartSync();

        if (SessionOperationCompleted != null) SessionOperationCompleted(true);
    }

    /// <summary>
    /// Shows a toast and raises StateChangeFailed, then logs out of the social network while still
    /// locked. The logout callback then decides how the operation ends.
    /// </summary>
    public virtual void OnGameServerLoginFailedEvent(IAuthorizationServerApi sender, ServerApiError error) {
        if (!isLocked) {
            return;
        }

        Debug.LogWarning("onBasisClientLoginFailedEvent", this);

        DebugConsole.Log("fb logging out...");

        Toast.Log("Sync error!", Toast.LogLevel.Error, 4);

        if (StateChangeFailed != null)
            StateChangeFailed();

        socialClientSwitcher.LogOut();
    }

    /// <summary>
    /// A server logout is followed by a social logout; the lock stays held until that callback ends
    /// the operation.
    /// </summary>
    public virtual void OnGameServerLogoutSuccessedEvent(IAuthorizationServerApi sender, JSONNode answer) {
        if (!isLocked) {
            return;
        }

        socialClientSwitcher.LogOut();
    }
    #endregion

    public static class Events
    {
        public static class SocialLoginBegin
        {
            public const String name = "ModulesController.SocialLoginBegin";
            public static class Args
            {
                public const String socialNetworkTag = "socialNetworkTag";
            }
        }

        public static class SocialLoginComplete
        {
            public const String name = "ModulesController.SocialLoginComplete";
            public static class Args
            {
                public const String socialNetworkTag = "socialNetworkTag";
            }
        }
    }
}
