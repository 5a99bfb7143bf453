/*
 * Drives application startup as an abstract MonoBehaviour. init registers the shared services in
 * ComponentProvider and starts loading asset bundles. load starts a preloader timer coroutine and
 * a chain of virtual Init and After steps: music, then billing, then the social login path ending
 * in a game server login, while the GE manager loads alongside it. When GE loading completes, a
 * social session and a server modification sync start. A coroutine then waits for the bundles and
 * the sync before raising successLoadingEventHandler, and failures raise
 * failedLoadingEventHandler. init must run before load, because the chain uses the fields that
 * init fills.
 */
using AssetBundles;
using Assets.modules;
using Assets.modules.MigrationManager;
using Assets.modules.ServerApi;
using Assets.modules.Toast;
using Assets.modules.utils.Json;
using Assets.Modules.utils;
using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using Assets.scripts.gameModules;
using SomeCommonMigrations = Assets.Scripts.Controllers.UserProfileControllers.Migrations.MigrationConditionAction.SomeCommonMigrations;
using Assets.scripts.gameModules.gameSettings;
using Assets.modules.Sounds;
using BillingModule;
using BillingModule.BiilingProviders;
using Bonuses;
using DeepLinks;
using Firebase;
using GEM;
using Sales;
using SocialClientModule;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityUtils;
using UnityUtils.GameEventModule;
using Debug = UnityEngine.Debug;
using Time = UnityEngine.Time;
using UniversalAnalytics;

namespace Assets.Scripts.gameModules
{
    /// <summary>
    /// Subclasses supply the server API manager, and they can override any step of the chain to
    /// reorder or extend startup.
    /// </summary>
    public abstract class Loader : MonoBehaviour
    {
        protected abstract BaseServerApiManager CreateServerApiManager();

        public event Action successLoadingEventHandler;

        public event Action<string> failedLoadingEventHandler;

        public event Action<float> progressLoadingEventHandler;

        /// <summary>
        /// PlayerPrefs key for the value written once by SaveInstallDate.
        /// </summary>
        public const string _userPrefsInstallCoinsBonusName = "InstallDate";

        [SerializeField] private string _localizationFileName = "Localization";

        [SerializeField] [Header("Crash Reporter")]
        private string accessToken = "YOUR_CRASH_REPORTER_ACCESS_TOKEN";

        [SerializeField]
        private string popupResource = "SendErrorMessage/pc_SendErrorMessagePopup";

        [SerializeField] private Transform overlayUI;
        [SerializeField] private int inGameVersion;
        
        /// <summary>
        /// Order matters here. Game settings, the GE manager and the billing manager are fetched
        /// before InitServerApi, and authServerApi is set there before any login step of the chain
        /// can use it. customBuildSettings is read here, so Awake must already have run.
        /// </summary>
        public virtual void init()
        {
            DebugConsole.Log("PersistentDataPathProvider.persistentDataPath: " + PersistentDataPathProvider.persistentDataPath);

            var dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
            DebugConsole.Log("DataDirectory: " + (dataDirectory == null ? "null" : dataDirectory));

            dataDirectory = AppDomain.CurrentDomain.BaseDirectory;
            DebugConsole.Log("BaseDirectory: " + (dataDirectory == null ? "null" : dataDirectory));

            // The reporter is constructed for its side effects, and no reference to it is kept.
            if (!DebugModel.DisableCrashReporter)
                new CrashReporterNS.CrashReporter(accessToken,
                    DebugModel.CrashReporterEnvironment,
                    Application.version,
                    popupResource,
                    overlayUI);

            // Both database files are marked before any profile or user data code opens them.
            SQLite.SqliteDatabaseManager.Instance.ForbidDatabaseRecopying(DBFileNames.FbOfflineUds);
            SQLite.SqliteDatabaseManager.Instance.ForbidDatabaseRecopying(DBFileNames.UserProfile);

            SaveInstallDate();

            ComponentProvider.RegisterComponent(typeof(GEM.ModelFactoryProvider), CreateModelFactoryProvider());
            gameSettings = (SimpleGameSettings) ComponentProvider.RegisterInSingleScope(typeof(SimpleGameSettings));
            gameSettings.init();

            // The Facebook client is wrapped in a SocialClientSwitcher, while socialClientManager
            // below is resolved separately as ISocialNetworkService from the provider.
            BaseSocialClientManager socialManager = null;
            socialManager = new FacebookClientManager(false);
            ComponentProvider.RegisterComponent(typeof(SocialClientSwitcher),
                new SocialClientSwitcher(socialManager));

            geManager = (BaseGEManager) ComponentProvider.GetProviderComponent(typeof(BaseGEManager));
            gameEventManager = (GameEventManager) ComponentProvider.RegisterInSingleScope(typeof(GameEventManager));
            billingManager = (BillingManager) ComponentProvider.RegisterInSingleScope(typeof(BillingManager));
            socialClientManager =
                (ISocialNetworkService) ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));
            // When analytics are disabled, analytics and analyticsController stay null.
            if (!DebugModel.DisableAnalytics)
            {
                analytics = (UniversalAnalyticsModule) ComponentProvider.GetProviderComponent(
                    typeof(UniversalAnalyticsModule));
                analyticsController =
                    (UniversalAnalyticsController) ComponentProvider.RegisterInSingleScope(typeof(UniversalAnalyticsController));
            }

            InitServerApi();

            socialRequestController =
                (SocialRequestController) ComponentProvider.RegisterInSingleScope(typeof(SocialRequestController));
            socialRequestController.Init();

            userProgressController =
                (UserProgressController) ComponentProvider.RegisterInSingleScope(typeof(UserProgressController));
            userProgressController.Init();

            if (DebugModel.EnableTimeScaleView)
            {
                ComponentProvider.RegisterInSingleScope(typeof(TimeScaleView));
            }

            var focusGroupController = new FocusGroups.FocusGroupController(OnFGLoaded);
            ComponentProvider.RegisterComponent(typeof(FocusGroups.FocusGroupController), focusGroupController);

            var adaptivityVersionControllerContainer = new AdaptivityVersionController();
            ComponentProvider.RegisterComponent(typeof(AdaptivityVersionController), adaptivityVersionControllerContainer);

            CommonAssetBundleManager.Instance.Initialize();
            // The flag is reset before the loader starts, so OnAppLoadingComlete waits until
            // OnBundlesLoaded reports this load.
            bundlesLoaded = false;
            AssetBundleLoader abLoader =
                new AssetBundleLoader(CommonAssetBundleManager.Instance.immortalBundles, OnBundlesLoaded);
            abLoader.Load();

            ComponentProvider.RegisterComponent(typeof(OfferManager), new OfferManager());
            OperationAllowanceContainer operationAllowance = new OperationAllowanceContainer();
            ComponentProvider.RegisterComponent(typeof(OperationAllowanceContainer), operationAllowance);

            ComponentProvider.RegisterComponent(typeof(MigrationManager), new MigrationManager(DebugModel.currentInGameVersion));

            // && binds tighter than ||, so each pair is one case: a write flag counts only when it
            // matches the current debug model mode. For example, writeInRelease does nothing in a
            // debug build.
            if (customBuildSettings.writeInDebug
                && customBuildSettings.debugModelSettings == CustomBuildSettings.DebugModelSettings.debug
                || customBuildSettings.writeInDebugWithoutLogs
                && customBuildSettings.debugModelSettings == CustomBuildSettings.DebugModelSettings.debugWithoutLogs
                || customBuildSettings.writeInRelease
                && customBuildSettings.debugModelSettings == CustomBuildSettings.DebugModelSettings.release)
            {
                new LogsWriter();
            }

            Localization.localizationFileName = _localizationFileName;
            // Registers a sale-table migration for the user profile database with minVersion 3,
            // maxVersion 4 and newVersion 5, running the statements in queryStrings.
            SomeCommonMigrations.SaleMigrationUpdate update = new SomeCommonMigrations.SaleMigrationUpdate();
            update.minVersion = 3;
            update.maxVersion = 4;
            update.newVersion = 5;
            update.fileName = DBFileNames.UserProfile;
            update.updateFileVersion = true;
            update.saveFileVersion = true;
            update.updateQuery = queryStrings;
            SomeCommonMigrations.SaleUpdates.Add(update);

            ComponentProvider.RegisterComponent(typeof(DeepLinksManager), new DeepLinksManager(customBuildSettings.deepLinkDecryptionKey));
            ComponentProvider.RegisterComponent(typeof(BonusManager), CreateBonusManager());
            ComponentProvider.RegisterComponent(typeof(FlyingRewardParametersPresetsContainer), flyingRewardPresets);
            ComponentProvider.RegisterComponent(typeof(BonusRefresher), new BonusRefresher(8));
            ComponentProvider.RegisterComponent(typeof(StreakEventController), new StreakEventController());
            ComponentProvider.RegisterComponent(typeof(SpecialOfferManager), CreateSpecialOfferManager());

            // The Firebase check is started last and runs asynchronously; startup does not wait
            // for it.
            InitFirebase();
        }

        /// <summary>
        /// SQL run by the sale migration above: one UPDATE of the existing 'superdeal' row and one
        /// INSERT of a 'superdeal2' row.
        /// </summary>
        private string[] queryStrings = { @"UPDATE sales SET maxsessioncount = 1, duration = 60,
                               maxtimesshown = 2000000000, maxtimesshownperperiod = 2000000000
                           WHERE name = 'superdeal';",

                @"INSERT INTO sales
                (name,
	            startdate,
	            enddate,
	            duration,
	            isperiodic,
	            salescompleted,
	            maxpaymentamount,
	            minpaymentamount,
	            maxsessioncount,
	            minsessioncount,
	            period,
	            timesshown,
	            maxtimesshown,
	            maxsalescompleted,
	            lasttimeshown,
	            isactive,
	            priority,
	            isusebutton,
	            maxtimesshownperperiod,
	            timesshownperperiod)
              VALUES('superdeal2',
	            0,
	            0,
	            120,
	            1,
	            0,
	            0,
	            10000000,
	            1,
	            0,
	            86400,
	            0,
	            2000000000,
	            1,
	            0,
	            1,
	            2,
	            1,
	            2000000000,
	            0)"
        };

        private void OnFGLoaded()
        {
        }

        private bool bundlesLoaded;
        /// <summary>
        /// Starts as true so the loading-complete wait does not block when no social session login
        /// begins. TryToStartSocialSession clears it, and OnModificationsSynced sets it again.
        /// </summary>
        private bool udSynced = true;

        private void OnBundlesLoaded()
        {
            bundlesLoaded = true;
        }

        /// <summary>
        /// Entry point of the loading chain after init. The timer coroutine runs until
        /// OnAppLoadingComlete stops it.
        /// </summary>
        public virtual void load()
        {
            preLoaderTimedEventsCoroutine = StartCoroutine(PreLoaderTimedEventsCoroutine());
            InitMusicController();
        }

        /// <summary>
        /// Alternative entry into the same chain that starts at InitMusicController.
        /// </summary>
        protected virtual void InitSettings()
        {
            AfterInitSettings();
        }

        protected virtual void AfterInitSettings()
        {
            InitMusicController();
        }

        public ModulesController _modulesController;
        public MusicController _musicController;

        /// <summary>
        /// The music setting mutes the audio manager's music controller, the one the scenes' playlists
        /// are registered with.
        /// </summary>
        protected virtual void InitMusicController()
        {
            // The music controller takes gameSettings, so the music setting from init applies
            // before playback.
            _musicController = Singleton<AudioManager>.Instance.MusicController;
            _musicController.Init(gameSettings);
            AfterInitMusciController();
        }

        protected virtual void AfterInitMusciController()
        {
            InitBillingManager();
        }

        protected virtual void InitBillingManager()
        {
            billingManager.Init(customBuildSettings.billingPlatform);
            var sd = new LocalCurrencyBillingProvider();
            // The local currency provider is registered under the key typeof(Dictionary<Type,
            // int>).
            billingManager.RegisterBillingProvider(typeof(Dictionary<Type, int>),sd);
            AfterInitBillingManager();
        }

        /// <summary>
        /// InitGEManager runs as soon as InitSocialManager returns. GE loading does not wait for
        /// the social or server login callbacks.
        /// </summary>
        protected virtual void AfterInitBillingManager()
        {
            InitSocialManager();
            InitGEManager();
        }

        protected virtual void InitSocialManager()
        {
            DebugConsole.Log("SocialManager initing...");
            try
            {
                socialClientManager.Init();
                // The completion handler is attached after Init returns.
                socialClientManager.InitCompleted += OnSocialManagerInitCompleted;
            }
            catch (Exception e)
            {
                DebugConsole.Log(e, false, null, LogType.Error);
                // Any exception from Init or the subscription is treated as a failed social init,
                // which falls through to a game server login.
                OnSocialManagerInitCompleted(false);
            }
        }

        /// <summary>
        /// Detaches itself, so each completion is handled once. On failure it skips social login
        /// and goes straight to the game server.
        /// </summary>
        protected virtual void OnSocialManagerInitCompleted(bool result)
        {
            socialClientManager.InitCompleted -= OnSocialManagerInitCompleted;
            if (!result)
            {
                LoginOnGameServer();
                return;
            }
            
            DebugConsole.Log("SocialManager success initing");
            AfterInitSocialManager();
        }

        protected virtual void AfterInitSocialManager()
        {
            // Gameroom builds always attempt a Facebook login, whatever fbFakeLogin says.
            if (CustomBuildSettings.Instance.gameroom)
            {
                DebugConsole.Log("Login into FB due to Gameroom build");
                socialClientManager.LoginCompleted += OnSocialManagerLoginCompleted;
                socialClientManager.LogIn();
                return;
            }

            // fbFakeLogin decides whether a social session should be used. Without a verified
            // connection, the login is skipped for a server-only login.
            if (gameSettings.fbFakeLogin)
            {
                if (socialClientManager.IsLogIn)
                {
                    DebugConsole.Log("SocialManager already logged in, using old session...");
                    AfterLoginSocialManager();
                }
                else if (Singleton<InternetReachabilityVerifier>.Instance.status == InternetReachabilityVerifier.Status.NetVerified)
                {
                    DebugConsole.Log("SocialManager loggining...");
                    LoginSocialManager();
                }
                else
                {
                    LoginOnGameServer();
                }
            }
            else
            {
                // A social session left over while fbFakeLogin is off is logged out first; the
                // server login then follows in OnSocialManagerLogoutCompleted.
                if (socialClientManager.IsLogIn)
                {
                    Debug.LogWarning("!gameSettings.fbFakeLogin && socialClientManager.IsLogIn");
                    socialClientManager.LogoutCompleted += OnSocialManagerLogoutCompleted;

                    DebugConsole.Log("SocialManager logging out...");
                    socialClientManager.LogOut();
                }
                else
                {
                    LoginOnGameServer();    
                }
            }
        }

        protected virtual void LoginSocialManager()
        {
            socialClientManager.LoginCompleted += OnSocialManagerLoginCompleted;
            DebugConsole.Log("SocialManager loggining...");
            socialClientManager.LogIn();
        }

        /// <summary>
        /// Every outcome leads to LoginOnGameServer. A user cancel also clears fbFakeLogin, so
        /// later startups skip the social login.
        /// </summary>
        protected virtual void OnSocialManagerLoginCompleted(bool result,
            LoginFailReason reason,
            string comment)
        {
            DebugConsole.Log("OnSocialManagerLoginCompleted");
            socialClientManager.LoginCompleted -= OnSocialManagerLoginCompleted;

            if (!result)
            {
                if (reason == LoginFailReason.USER_CANCELLED)
                {
                    gameSettings.fbFakeLogin = false;
                }

                DebugConsole.Log(comment, LogType.Error, false);
                LoginOnGameServer();
            }
            else
            {
                DebugConsole.Log("SocialManager success loggining");
                AfterLoginSocialManager();
            }
        }

        protected virtual void AfterLoginSocialManager()
        {
            socialClientManager.User.LoadProfilePicture(64, 64);
            LoginOnGameServer();
        }

        /// <summary>
        /// AfterLoginOnGameServer runs right after Login is requested, not from the success
        /// handler, so it does not wait for the server answer.
        /// </summary>
        protected virtual void LoginOnGameServer()
        {
            authServerApi.LoginSuccessCompletedEvent += OnSuccessLoginOnGameServer;
            authServerApi.LoginFailedCompletedEvent += OnFailedLoginOnGameServer;
            DebugConsole.Log("Server loggining...");
            authServerApi.Login(false);
            AfterLoginOnGameServer();
        }

        /// <summary>
        /// Both handlers detach both events, so whichever fires first ends this login attempt's
        /// subscriptions.
        /// </summary>
        protected virtual void OnSuccessLoginOnGameServer(IAuthorizationServerApi sender,
            JSONNode answer)
        {
            authServerApi.LoginSuccessCompletedEvent -= OnSuccessLoginOnGameServer;
            authServerApi.LoginFailedCompletedEvent -= OnFailedLoginOnGameServer;
            DebugConsole.Log("Server success loggining");
        }

        protected virtual void OnFailedLoginOnGameServer(IAuthorizationServerApi sender,
            ServerApiError error)
        {
            authServerApi.LoginSuccessCompletedEvent -= OnSuccessLoginOnGameServer;
            authServerApi.LoginFailedCompletedEvent -= OnFailedLoginOnGameServer;
        }

        /// <summary>
        /// Social requests are loaded only when a social session exists at this point.
        /// </summary>
        protected virtual void AfterLoginOnGameServer()
        {
            if(socialClientManager.IsLogIn)
                InitSocialRequestController();
        }

        protected virtual void InitSocialRequestController()
        {
            socialRequestController.LoadRequests();
        }

        /// <summary>
        /// With fbFakeLogin the last social network tag is passed, and otherwise null.
        /// OnCompletedLogoutSocialManager reuses null for the local retry.
        /// </summary>
        protected virtual void InitGEManager()
        {
            DebugConsole.Log("GEManager initing...");
            geManager.init();
            geManager.loadingEventHandler += OnGEManagerLoadingEvent;

            geManager.Load(gameSettings.fbFakeLogin ? gameSettings.lastSocialNetworkTag : null);
        }

        /// <summary>
        /// Stays subscribed across a failed social-mode load, so the local retry started through
        /// the logout handlers reports back here.
        /// </summary>
        protected virtual void OnGEManagerLoadingEvent(object sender, AbstractGEManager.LoadingEventArgs eArgs)
        {
            switch (eArgs.state)
            {
                case AbstractGEManager.LoadingEventArgs.LoadingState.inProgress:
                {
                    break;
                }
                case AbstractGEManager.LoadingEventArgs.LoadingState.failed:
                {
                    // First failure in social mode: fbFakeLogin is turned off, then the game
                    // server logout leads to a social logout and a local Load(null). A second
                    // failure takes the else branch.
                    if (gameSettings.fbFakeLogin)
                    {
                        gameSettings.fbFakeLogin = false;
                        DebugConsole.Log("failed loading remote gems. switching to local gems");

                        authServerApi.LogoutSuccessCompletedEvent += OnSuccessLogoutOnGameServer;
                        DebugConsole.Log("basis logging out...");
                        authServerApi.Logout();
                    }
                    else
                    {
                        // Terminal failure: detaches and raises failedLoadingEventHandler through
                        // OnAppLoadingFailed.
                        geManager.loadingEventHandler -= OnGEManagerLoadingEvent;
                        Debug.LogError("GEManager failed initing:" + eArgs.lastErrorMsg);
                        OnAppLoadingFailed("GEManager failed initing:" + eArgs.lastErrorMsg);
                    }


                    break;
                }
                case AbstractGEManager.LoadingEventArgs.LoadingState.complete:
                {
                    // Keeps lastFbUserId in step with the logged-in social user, and writes it
                    // only when it differs.
                    if (socialClientManager.IsLogIn && gameSettings.fbFakeLogin)
                    {
                        if (!string.Equals(gameSettings.lastFbUserId, socialClientManager.User.Id))
                        {
                            gameSettings.lastFbUserId = socialClientManager.User.Id;
                        }
                    }

                    geManager.loadingEventHandler -= OnGEManagerLoadingEvent;

                    DebugConsole.Log("GEManager success initing");
                    AfterInitGEManager();
                    break;
                }
            }
        }

        protected void StartModificationSync()
        {
            geManager.getUserDataManager().DoModificationsSyncFromServer();
        }

        /// <summary>
        /// TryToStartSocialSession runs before StartModificationSync, so the
        /// ModificationsFromServerSynced handler is attached before the sync is requested.
        /// </summary>
        protected virtual void AfterInitGEManager()
        {
            DebugConsole.Log("After GEM init");
            var dlManager = ComponentProvider.GetProviderComponent(typeof(DeepLinksManager)) as DeepLinksManager;
            dlManager?.Init();
            
            TryToStartSocialSession();
            StartModificationSync();
            StartCoroutine(OnAppLoadingComlete());
        }

        protected virtual void TryToStartSocialSession()
        {
            _modulesController = (ModulesController) ComponentProvider.RegisterInSingleScope(typeof(ModulesController));
            _modulesController.Init();

            sessionEstablisher =
                (SessionEstablisher) ComponentProvider.RegisterInSingleScope(typeof(SessionEstablisher));
            sessionEstablisher.Init();

            // Only a started login makes the completion wait for the server modification sync.
            if (sessionEstablisher.TryStartLogin())
            {
                udSynced = false;
                geManager.getUserDataManager().ModificationsFromServerSynced += OnModificationsSynced;
            }
        }

        #region variables without changes

        [SerializeField] private Bonuses.FlyingRewardParametersPresetsContainer flyingRewardPresets;

        protected BaseGEManager geManager;
        protected BillingManager billingManager;

        protected ISocialNetworkService socialClientManager;
        protected GameEventManager gameEventManager;
        protected GameSettings gameSettings;
        protected IUniversalAnalytics analytics;
        protected UniversalAnalyticsController analyticsController;
        protected IAuthorizationServerApi authServerApi;
        protected SocialRequestController socialRequestController;
        protected UserProgressController userProgressController;
        protected SessionEstablisher sessionEstablisher;

        /// <summary>
        /// Writes only on the first run. Later runs keep the stored value, which is the result of
        /// TimeSpanUtil.GetUtcOffset for the local time, cast to int.
        /// </summary>
        private void SaveInstallDate()
        {
            if (!PlayerPrefs.HasKey(_userPrefsInstallCoinsBonusName))
            {
                var installDate = Assets.modules.utils.DateUtils.TimeSpanUtil.GetUtcOffset(DateTime.Now);
                PlayerPrefs.SetInt(_userPrefsInstallCoinsBonusName, (int)installDate);
                PlayerPrefs.Save();
            }
        }

        protected LobbyToInGamePasser _lobbyToInGamePasser;
        protected DeviceStatus deviceStatus;
        protected CustomBuildSettings customBuildSettings;
        private string _hostUrl;

        /// <summary>
        /// Caches the build settings that init and the billing and deep link steps read.
        /// </summary>
        protected virtual void Awake()
        {
            customBuildSettings = CustomBuildSettings.Instance;
        }

        /// <summary>
        /// Logs the error, shows a localized toast, then notifies the subscribers.
        /// </summary>
        protected virtual void OnAppLoadingFailed(string errorMsg)
        {
            Debug.LogException(new Exception("APP LOADING FAILED " + errorMsg));
            Toast.Log(Localization.Get("loading_error"), Toast.LogLevel.Error, 99f);

            if (failedLoadingEventHandler != null)
                failedLoadingEventHandler(errorMsg);
        }

        protected virtual void OnLoadinStateChanged(float progress)
        {
            if (progressLoadingEventHandler != null)
                progressLoadingEventHandler(progress);
        }

        /// <summary>
        /// Detaches itself and releases the udSynced wait in OnAppLoadingComlete.
        /// </summary>
        private void OnModificationsSynced()
        {
            var ud = geManager.getUserDataManager();
            ud.ModificationsFromServerSynced -= OnModificationsSynced;

            udSynced = true;
        }

        /// <summary>
        /// Detaches and continues to the server login only when result is true. When it is false,
        /// the handler stays attached and nothing follows.
        /// </summary>
        private void OnSocialManagerLogoutCompleted(bool result, string comment)
        {
            if (result)
            {
                socialClientManager.LogoutCompleted -= OnSocialManagerLogoutCompleted;

                DebugConsole.Log("SocialManager success logout");

                LoginOnGameServer();
            }
        }

        /// <summary>
        /// Second step of the social-mode failure path: after the server logout, it logs out of the
        /// social network.
        /// </summary>
        private void OnSuccessLogoutOnGameServer(IAuthorizationServerApi sender, JSONNode answer)
        {
            authServerApi.LogoutSuccessCompletedEvent -= OnSuccessLogoutOnGameServer;
            DebugConsole.Log("basis success logout");

            socialClientManager.LogoutCompleted += OnCompletedLogoutSocialManager;
            DebugConsole.Log("fb logging out...");
            socialClientManager.LogOut();
        }

        /// <summary>
        /// Last step of that path: reloads the GE manager without a social tag. The result arrives
        /// in OnGEManagerLoadingEvent, which is still subscribed.
        /// </summary>
        private void OnCompletedLogoutSocialManager(bool result, string comment)
        {
            if (result)
            {
                socialClientManager.LogoutCompleted -= OnCompletedLogoutSocialManager;

                DebugConsole.Log("fb success logout");

                DebugConsole.Log("geManager loading (local gems)");
                geManager.Load(null);
            }
        }

        /// <summary>
        /// Completion waits for three conditions, checked once per frame: bundles loaded, the
        /// bundle manager initialized, and user data synced.
        /// </summary>
        protected virtual IEnumerator OnAppLoadingComlete()
        {
            SendPreloader99PercentEvent();
            DebugConsole.Log("APP LOADING COMPLETE");         

            float syncTimer = 0;
            while (!bundlesLoaded || !CommonAssetBundleManager.Instance.Initialized || !udSynced)
            {
                yield return null;
                // Counts only time spent waiting on the sync. NaN marks the warning as shown, and
                // because of the IsNaN check it is shown at most once. For example, at 0.5 s per
                // frame the 21st frame reaches 10.5 s, which is over 10, and triggers the warning.
                if (!udSynced && !float.IsNaN(syncTimer))
                {
                    syncTimer += Time.unscaledDeltaTime;
                    if (syncTimer > 10)
                    {
                        this.geManager.getUserDataManager().ShowSyncWarning(null);
                        syncTimer = float.NaN;
                    }
                }
            }

            // Stops the 15-second timed events before the final loading-time event, so no timed
            // event follows it.
            if (preLoaderTimedEventsCoroutine != null)
            {
                StopCoroutine(preLoaderTimedEventsCoroutine);
                preLoaderTimedEventsCoroutine = null;
            }

            // loadingTime is rounded to whole seconds, for example 23.6 becomes 24.
            SendPreloaderLoadingTimeEvent(Mathf.RoundToInt(loadingTime));

            // Hides any sync warning shown during the wait before success is reported.
            geManager.getUserDataManager().StopSyncWarning();

            if (successLoadingEventHandler != null)
                successLoadingEventHandler();
        }

        /// <summary>
        /// Registers the subclass's manager and takes the authorization API used by every login and
        /// logout step.
        /// </summary>
        protected virtual void InitServerApi()
        {
            BaseServerApiManager serverApiManager = CreateServerApiManager();
            ComponentProvider.RegisterComponent(typeof(BaseServerApiManager), serverApiManager);
            authServerApi =
                (IAuthorizationServerApi) serverApiManager.GetServerApi(typeof(IAuthorizationServerApi));
        }

        /// <summary>
        /// ProductModel instances get their own factory; subclasses can add more factories.
        /// </summary>
        protected virtual ModelFactoryProvider CreateModelFactoryProvider()
        {
            ModelFactoryProvider provider = new ModelFactoryProvider();
            provider.AddFactory(typeof(ProductModel), new ProductModelFactory());
            return provider;
        }

        protected virtual BonusManager CreateBonusManager()
        {
            BonusManager mng = new BonusManager();
            return mng;
        }

        protected virtual SpecialOfferManager CreateSpecialOfferManager()
        {
            SpecialOfferManager mng = new SpecialOfferManager();
            return mng;
        }

        private void InitFirebase()
        {
            // The callback runs when the dependency check finishes and only logs the outcome.
            FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
            {
                var dependencyStatus = task.Result;
                if (dependencyStatus == DependencyStatus.Available)
                {
                    FirebaseApp app = FirebaseApp.DefaultInstance;
                    DebugConsole.Log($"Hello firebase {app.Name}");
                }
                else
                {
                    DebugConsole.Log($"Could not resolve all Firebase dependencies: {dependencyStatus}", LogType.Error, false);
                }
            });
        }

        #endregion

        #region preLoader

        /// <summary>
        /// Adds unscaled frame time to loadingTime and sends a timed event each time the next
        /// 15-second mark is passed. For example, at 15.02 s it sends 15 and moves the mark to 30.
        /// After a long frame that jumps from 14 to 40, one event goes out per frame until the mark
        /// is past 40.
        /// </summary>
        private IEnumerator PreLoaderTimedEventsCoroutine()
        {
            const float sendTime = 15.0f;
            var nextSendTime = sendTime;

            while (true)
            {
                yield return null;
                loadingTime += Time.unscaledDeltaTime;

                if (loadingTime >= nextSendTime)
                {
                    SendPreloaderTimedEvent(Mathf.RoundToInt(loadingTime));
                    nextSendTime += sendTime;
                }
            }
        }

        /// <summary>
        /// RegisterGameEvent is called on each send with the same name.
        /// </summary>
        private void SendPreloaderTimedEvent(int totalTime)
        {
            var args = new GameEventsArgs(null);
            args.SetArg("TotalTime", totalTime);
            gameEventManager.Notify(gameEventManager.RegisterGameEvent("Preloader.TimedEvent"), args, false);
        }

        private void SendPreloaderLoadingTimeEvent(int totalTime)
        {
            var args = new GameEventsArgs(null);
            args.SetArg("TotalTime", totalTime);
            gameEventManager.Notify(gameEventManager.RegisterGameEvent("Preloader.LodingTimeEvent"), args, false);
        }

        /// <summary>
        /// Sent when OnAppLoadingComlete starts, before it waits for bundles and sync.
        /// </summary>
        private void SendPreloader99PercentEvent()
        {
            var args = new GameEventsArgs(null);
            gameEventManager.Notify(gameEventManager.RegisterGameEvent("Preloader.99Percent"), args, false);
        }

        /// <summary>
        /// Only PreLoaderTimedEventsCoroutine adds to loadingTime, so the reported loading time is
        /// counted from load() until the coroutine is stopped.
        /// </summary>
        private Coroutine preLoaderTimedEventsCoroutine;
        private float loadingTime;

        #endregion
    }
}
