/*
 * Drives a login session through the Closed, Opening, WaitingForSync, Opened and Closing states,
 * while subclasses supply the actual login, logout and ping requests. Login logs out first unless
 * the session is Closed. It then sends a login whose raw answer goes through ProcessAnswer into
 * OnLoginAnswerReceived; if the server asks for a merge, an IMergeDirectionProvider picks a
 * direction, a coroutine waits for the user profile, and a second login is sent. A successful
 * login opens the session and starts a repeating ping timer, and a ping rejected for an invalid
 * token starts a silent relogin. Login network failures close the session and retry once
 * reachability is verified, while logout failures count as successes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.modules.utils.Json;
using Assets.modules.utils.timer;
using Assets.Modules.utils.singletone;
using Assets.Modules.utils;
using Assets.scripts.Controllers.UserProfileControllers;

namespace Assets.modules.ServerApi
{
    public abstract class BaseAuthorizationServerApi : BaseServerApi, IAuthorizationServerApi
    {
        /// <summary>
        /// Seconds during which an automatic Login on an Opened session is answered without a
        /// request. The constructor sets lastLoginRequest to minus this value so that even an
        /// automatic call at startup falls outside the window: at 5 s, 5 - (-20) = 25, which is not
        /// below 20.
        /// </summary>
        private const float MINIMUM_RELOGIN_TRESHOLD = 20f;

        /// <summary>
        /// Seconds between pings. Zero or less makes RunPingTimer and StopPingTimer return at once,
        /// so no pinging happens.
        /// </summary>
        private readonly float pingPeriod;

        private SessionState currentSessionState;
        private ITimer pingTimer;
        /// <summary>
        /// Time.realtimeSinceStartup of the last Login call that got past the Opening and
        /// WaitingForSync guard.
        /// </summary>
        private float lastLoginRequest;
        /// <summary>
        /// Set only when the merge direction is UseServer; the next login success then resets local
        /// progress before the session opens.
        /// </summary>
        private bool forceModificationsLoadAfterLogin;
        /// <summary>
        /// True while a login sent after an InvalidToken ping is pending; OnLoginSuccessCompleted
        /// then neither restarts the ping timer nor raises LoginSuccessCompletedEvent. StartLogin
        /// clears it.
        /// </summary>
        private bool reLoggingIn;

        public event RequestSuccessCompletedDelegate<IAuthorizationServerApi> LoginSuccessCompletedEvent;
        public event RequestFailedCompletedDelegate<IAuthorizationServerApi> LoginFailedCompletedEvent;
        public event RequestSuccessCompletedDelegate<IAuthorizationServerApi> PingSuccessCompletedEvent;
        public event RequestFailedCompletedDelegate<IAuthorizationServerApi> PingFailedCompletedEvent;
        public event RequestSuccessCompletedDelegate<IAuthorizationServerApi> LogoutSuccessCompletedEvent;

        public SessionState CurrentSessionState
        {
            get { return currentSessionState; }
        }

        /// <summary>
        /// Implementations send the request and report either the raw answer string or a network
        /// error through the callbacks. mergeDirection is NoMerge for ordinary logins and the
        /// chosen direction on the login that follows a merge request.
        /// </summary>
        protected abstract void SendLoginRequest(System.Action<String> onSuccessRequestCallback, System.Action<NetworkRequest.NetworkRequestError> onFailedRequestCallback, MergeDirection mergeDirection);
        protected abstract void SendLogoutRequest(System.Action<String> onSuccessRequestCallback, System.Action<NetworkRequest.NetworkRequestError> onFailedRequestCallback);
        protected abstract void SendPingRequest(System.Action<String> onSuccessRequestCallback, System.Action<NetworkRequest.NetworkRequestError> onFailedRequestCallback);

        public BaseAuthorizationServerApi(float pingPeriod, string hostUrl)
            : base(hostUrl)
        {
            this.pingPeriod = pingPeriod;
            lastLoginRequest = -MINIMUM_RELOGIN_TRESHOLD;
            currentSessionState = SessionState.Closed;
            forceModificationsLoadAfterLogin = false;
        }

        public void Login(bool automatic = false)
        {
            DebugConsole.Log("BaseAuthApi.Login :: state = " + currentSessionState);
            // An automatic call on an Opened session within the threshold sends nothing and
            // reports success with an empty JSONClass. For example, last request at 100 s and
            // automatic call at 110 s gives 10 < 20, so it is ignored. Non-automatic calls skip
            // this check.
            if (automatic && Time.realtimeSinceStartup - lastLoginRequest < MINIMUM_RELOGIN_TRESHOLD && SessionState.Opened == currentSessionState)
            {
                DebugConsole.Log("Relogin request ignored due to too fast attempts");
                if (LoginSuccessCompletedEvent != null)
                    LoginSuccessCompletedEvent(this, new JSONClass());
                return;
            }

            // A login is already in flight or local progress is being reset, so the call is
            // dropped without any event.
            if (SessionState.WaitingForSync == currentSessionState || SessionState.Opening == currentSessionState)
                return;

            lastLoginRequest = Time.realtimeSinceStartup;
            // Opened or Closing sessions are logged out first. Both logout callbacks start the
            // login, so a failed logout does not block it.
            if (currentSessionState != SessionState.Closed)
            {
                SendLogoutRequest(LoginAfterSuccessfulLogout, LoginAfterFailedLogout);
            }
            else
            {
                StartLogin();
            }
        }

        private void StartLogin()
        {
            // Opening makes further Login calls return early until the answer arrives. reLoggingIn
            // is cleared so that this login raises the success event.
            currentSessionState = SessionState.Opening;
            reLoggingIn = false;
            SendLoginRequest(OnLoginSuccessRequest, OnLoginFailedRequest, MergeDirection.NoMerge);
        }

        private void LoginAfterFailedLogout(NetworkRequest.NetworkRequestError error)
        {
            StartLogin();
        }

        private void LoginAfterSuccessfulLogout(string answer)
        {
            StartLogin();
        }

        /// <summary>
        /// Closed reports success at once with an empty JSONClass, and Closing is ignored because a
        /// logout is already pending. Opened sends the request, and Opening throws. WaitingForSync
        /// matches no case, so nothing happens.
        /// </summary>
        public void Logout()
        {
            switch (currentSessionState)
            {
                case SessionState.Closed:
                    if (LogoutSuccessCompletedEvent != null)
                        LogoutSuccessCompletedEvent(this, new JSONClass());
                    break;
                case SessionState.Closing:
                    break;
                case SessionState.Opened:
                    currentSessionState = SessionState.Closing;
                    SendLogoutRequest(OnLogoutSuccessRequest, OnLogoutFailedRequest);
                    break;
                case SessionState.Opening:
                    throw new Exception("currentSessionState == SessionState.Opening");
            }
        }

        /// <summary>
        /// A missing or false mergeRequired flag completes the login with this answer. When the
        /// flag is true, the session stays Opening while a registered IMergeDirectionProvider picks
        /// a direction, and its callback leads to a second login. Without a provider the login
        /// fails and the session closes.
        /// </summary>
        private void OnLoginAnswerReceived(JSONNode answer)
        {
            if (!JSON.IsNull(answer, "mergeRequired") && answer["mergeRequired"].AsBool)
            {
                IMergeDirectionProvider provider = ComponentProvider.GetProviderComponent(typeof(IMergeDirectionProvider)) as IMergeDirectionProvider;
                if (provider == null)
                {
                    OnLoginFailedCompleted(new ServerApiError(String.Empty, "server requested merge, but nobody can provide it"));
                }
                else
                {
                    provider.GetDirection(answer, OnMergeDirectionReceived);
                }
            }
            else
            {
                OnLoginSuccessCompleted(answer);
            }
        }

        /// <summary>
        /// Polls once per frame until the game manager returns a PCGEUserDataManger, then sets
        /// WaitingForSync so that Login calls are dropped during the reset. The reset's callback
        /// re-enters OnLoginSuccessCompleted with the flag already cleared, so the session then
        /// opens normally.
        /// </summary>
        IEnumerator DoResetLocalProgress(JSONNode answer)
        {
            AbstractGEManager gem = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
            PCGEUserDataManger udManager = gem.getUserDataManager() as PCGEUserDataManger;

            while (udManager == null)
            {
                yield return null;
                udManager = gem.getUserDataManager() as PCGEUserDataManger;
            }

            currentSessionState = SessionState.WaitingForSync;

            udManager.ResetUnmergableLocalProgress(() => { OnLoginSuccessCompleted(answer); });
        }

        private void OnMergeDirectionReceived(MergeDirection direction)
        {
            CoroutineRunner.ImmortalInstance.StartCoroutine(MergeProgressAndRelogin(direction));
        }

        /// <summary>
        /// Yields at least one frame, then polls until an IUserProfileController resolves to a
        /// UserProfileController with a loaded model, and allows quest focus group changes before
        /// the second login. UseServer also sets forceModificationsLoadAfterLogin so that the
        /// resulting success resets local progress. Both branches send the login with the received
        /// direction.
        /// </summary>
        IEnumerator MergeProgressAndRelogin(MergeDirection direction)
        {
            UserProfileController userProfile = null;

            while (userProfile == null)
            {
                yield return null;
                userProfile = ComponentProvider.GetProviderComponent(typeof(IUserProfileController)) as UserProfileController;
            }

            while (userProfile.UserProfile == null || !userProfile.UserProfile.ModelLoaded)
            {
                yield return null;
            }

            userProfile.UserProfile.QuestFocusGroupChangeAllowed = true;

            if (MergeDirection.UseServer == direction)
            {
                forceModificationsLoadAfterLogin = true;
                SendLoginRequest(OnLoginSuccessRequest, OnLoginFailedRequest, MergeDirection.UseServer);
            }
            else
            {
                SendLoginRequest(OnLoginSuccessRequest, OnLoginFailedRequest, direction);
            }
        }

        protected virtual void OnLoginSuccessRequest(String answer)
        {
            ProcessAnswer(answer, OnLoginAnswerReceived, OnLoginFailedCompleted);
        }

        /// <summary>
        /// The failure is reported first, which closes the session. A reachability handler is then
        /// subscribed so that the login is retried once the network is verified.
        /// </summary>
        protected virtual void OnLoginFailedRequest(NetworkRequest.NetworkRequestError error)
        {
            OnLoginFailedCompleted(NetworkErrorServerApiError);
            Singleton<InternetReachabilityVerifier>.Instance.statusChangedDelegate += new InternetReachabilityVerifier.StatusChangedDelegate(OnInternetReachabilityStatusChanged);
        }

        /// <summary>
        /// Other statuses are ignored. On NetVerified the handler unsubscribes itself and calls a
        /// non-automatic Login only if the session is still Closed, so a session opened in the
        /// meantime is left alone.
        /// </summary>
        private void OnInternetReachabilityStatusChanged(InternetReachabilityVerifier.Status newStatus)
        {
            if (newStatus == InternetReachabilityVerifier.Status.NetVerified)
            {
                Singleton<InternetReachabilityVerifier>.Instance.statusChangedDelegate -= new InternetReachabilityVerifier.StatusChangedDelegate(OnInternetReachabilityStatusChanged);
                if (currentSessionState == SessionState.Closed)
                {
                    Login();
                }
            }
        }

        /// <summary>
        /// The flag is cleared before the coroutine starts so that the reset's callback back into
        /// this method takes the normal branch. During a silent relogin the state becomes Opened
        /// again, the still-running ping timer is not recreated, and no event is raised.
        /// </summary>
        protected virtual void OnLoginSuccessCompleted(JSONNode answerJson)
        {
            DebugConsole.Log("Login Success :: answer :: \n" + answerJson.ToString());
            if (forceModificationsLoadAfterLogin)
            {
                forceModificationsLoadAfterLogin = false;
                CoroutineRunner.ImmortalInstance.StartCoroutine(DoResetLocalProgress(answerJson));
            }
            else
            {
                currentSessionState = SessionState.Opened;
                if (!reLoggingIn)
                {
                    RunPingTimer();
                    if (LoginSuccessCompletedEvent != null)
                        LoginSuccessCompletedEvent(this, answerJson);
                }
            }
        }

        protected virtual void OnLoginFailedCompleted(ServerApiError error)
        {
            Debug.LogWarning(error);
            DebugConsole.Log("Login Failes :: answer :: \n" + error.ToString());
            currentSessionState = SessionState.Closed;
            if (LoginFailedCompletedEvent != null)
                LoginFailedCompletedEvent(this, error);
        }

        protected virtual void OnLogoutSuccessRequest(String answer)
        {
            ProcessAnswer(answer, OnLogoutSuccessCompleted, OnLogoutFailedCompleted);
        }

        protected virtual void OnLogoutFailedRequest(NetworkRequest.NetworkRequestError error)
        {
            OnLogoutFailedCompleted(NetworkErrorServerApiError);
        }

        protected virtual void OnLogoutSuccessCompleted(JSONNode answerJson)
        {
            currentSessionState = SessionState.Closed;
            StopPingTimer();
            if (LogoutSuccessCompletedEvent != null)
                LogoutSuccessCompletedEvent(this, answerJson);
        }

        /// <summary>
        /// A logout failure is only logged and then handled as a success, so the session always
        /// ends Closed.
        /// </summary>
        protected virtual void OnLogoutFailedCompleted(ServerApiError error)
        {
            Debug.LogWarning(error);
            OnLogoutSuccessCompleted(new JSONClass());
        }

        protected virtual void RunPingTimer()
        {
            if (0 >= pingPeriod)
                return;
            // A new timer is created for each successful non-silent login. OnPingTimer rearms it
            // right after sending, so pings repeat every pingPeriod seconds counted from each
            // send.
            pingTimer = new NotMonoBehaviourTimer();
            pingTimer.TimeOutEvent += OnPingTimer;
            pingTimer.BeginCount(pingPeriod);
        }

        protected virtual void StopPingTimer()
        {
            if (0 >= pingPeriod)
                return;
            pingTimer.TimeOutEvent -= OnPingTimer;
            pingTimer = null;
        }

        protected virtual void OnPingTimer(ITimer sender)
        {
            SendPingRequest(OnPingSuccessRequest, OnPingFailedRequest);
            pingTimer.BeginCount(pingPeriod);
        }

        protected virtual void OnPingSuccessRequest(String answer)
        {
            // Answers that arrive after the session has left Opened, for example during a logout,
            // are discarded.
            if (currentSessionState != SessionState.Opened)
                return;

            ProcessAnswer(answer, OnPingSuccessCompleted, OnPingFailedCompleted);
        }

        protected virtual void OnPingFailedRequest(NetworkRequest.NetworkRequestError error)
        {
            if (currentSessionState != SessionState.Opened)
                return;
            // An InvalidToken error logs in again with NoMerge while the state stays Opened. Its
            // answer goes through the normal login path with reLoggingIn set, and its failure
            // callback does nothing. Any other error raises PingFailedCompletedEvent.
            if (NetworkRequest.NetworkRequestError.InvalidToken == error)
            {
                reLoggingIn = true;
                SendLoginRequest(OnLoginSuccessRequest, OnReLoginFailedRequest, MergeDirection.NoMerge);
            }
            else
                OnPingFailedCompleted(NetworkErrorServerApiError);
        }

        void OnReLoginFailedRequest(NetworkRequest.NetworkRequestError error)
        {
        }

        void OnReLoginSuccessRequest(String answer)
        {
        }

        protected virtual void OnPingSuccessCompleted(JSONNode answerJson)
        {
            if (PingSuccessCompletedEvent != null)
                PingSuccessCompletedEvent(this, answerJson);
        }

        protected virtual void OnPingFailedCompleted(ServerApiError error)
        {
            Debug.LogWarning(error);
            if (PingFailedCompletedEvent != null)
                PingFailedCompletedEvent(this, error);
        }
    }
}
