/*
 * Implements the friend, user-info, invite and notification operations of the base social manager
 * on top of a BaseSocialAPI object held in _api. Each public operation checks _api, refuses to
 * overlap with another through the single _requestInProgress flag, and hands the work to a helper
 * (UserInfoLoader, AppInviter or NotificationSender). That helper's completion event clears the
 * flag and raises the matching base-class notification. Friend loading runs in two stages: an API
 * call returns ids, then UserInfoLoader turns them into user objects stored in friendsCache.
 * Invitable friends are derived from the all-friends and in-app lists, which can take two API
 * round trips under one request.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Assets.Modules.utils;

using UnityEngine;

namespace SocialClientModule
{
    public abstract class APISocialClientManager : BaseSocialClientManager
    {
        /// <summary>
        /// Per-request user limit handed to UserInfoLoader when friend ids are resolved into user
        /// objects.
        /// </summary>
        protected int MAX_USERS_PER_REQUEST = 100;

        /// <summary>
        /// Login and page-display stages; LogOut compares against LOGGED_IN to decide whether to
        /// clear the friend cache.
        /// </summary>
        protected enum ClientState
        {
            NOT_LOGGED_IN = 0,
            AUTH_PAGE_LOADING = 1,
            AUTH_PAGE_SHOWN = 2,
            LOGGED_IN = 3,
            POST_PAGE_LOADING = 4,
            POST_PAGE_SHOWN = 5,
            NOTIFICATION_PAGE_LOADING = 6,
            NOTIFICATION_PAGE_SHOWN = 7,
            INVITE_PAGE_LOADING = 8,
            INVITE_PAGE_SHOWN = 9
        };

        /// <summary>
        /// API client used for all requests; GetFriends, InviteFriends and SendNotification throw
        /// if it is still null.
        /// </summary>
        protected BaseSocialAPI _api;

        /// <summary>
        /// Type asked for by the GetFriends call in progress; OnUserInfoLoaded reads it to decide
        /// which cache slot receives the loaded users and whether a second stage is needed.
        /// </summary>
        protected FriendsType _loadingType;

        /// <summary>
        /// Single busy flag shared by friend loading, LoadUserInfo, invites and notifications, so
        /// at most one of them runs at a time and a second call throws ConcurrentCallException;
        /// each completion or failure handler clears it.
        /// </summary>
        protected bool _requestInProgress;
        protected ClientState _state;

        /// <summary>
        /// Lists passed to the invite and the notification currently in progress.
        /// </summary>
        protected List<ISocialUser> _invitingFriends;
        protected List<ISocialUser> _notifyingUsers;

        public override void Init()
        {
            // base.Init creates an empty friendsCache, which GetFriends reads without a null
            // check, so Init must come before any friend loading.
            base.Init();

            _requestInProgress = false;
        }

        /// <summary>
        /// A cached list is served at once through the base OnFriendsLoaded, before the busy check,
        /// so cache hits work even while another request runs. Otherwise OnFriendsGetFinished is
        /// subscribed to the event of the API call that returns the ids. For INVITABLE_FRIENDS the
        /// first stage fetches whichever source list is missing, in-app users first, and
        /// OnUserInfoLoaded runs the remaining stage.
        /// </summary>
        public override void GetFriends(FriendsType friendsType = FriendsType.INAPP_FRIENDS)
        {
            if (_api == null)
            {
                throw new Exception("Social manager not initted or not logged in");
            }

            if (friendsCache.ContainsKey(friendsType))
            {
                base.OnFriendsLoaded(friendsCache[friendsType], friendsType);
                return;
            }

            if (_requestInProgress)
            {
                throw new ConcurrentCallException();
            }
            _requestInProgress = true;

            _loadingType = friendsType;

            if (friendsType == FriendsType.ALL_FRIENDS)
            {
                _api.FriendsGetFinished += OnFriendsGetFinished;
                _api.FriendsGet();
                return;
            }

            if (friendsType == FriendsType.INAPP_FRIENDS)
            {
                _api.FriendsGetAppUsersFinished += OnFriendsGetFinished;
                _api.FriendsGetAppUsers();
                return;
            }

            if (friendsType == FriendsType.INVITABLE_FRIENDS)
            {
                // Example: with in-app friends already cached, only the full list is fetched; on a
                // fresh login the in-app list comes first and the full list follows from
                // OnUserInfoLoaded.
                if (friendsCache.ContainsKey(FriendsType.INAPP_FRIENDS))
                {
                    _api.FriendsGetFinished += OnFriendsGetFinished;
                    _api.FriendsGet();
                    return;
                }
                else
                {
                    _api.FriendsGetAppUsersFinished += OnFriendsGetFinished;
                    _api.FriendsGetAppUsers();
                    return;
                }
            }
        }

        /// <summary>
        /// Shared completion handler for both id-returning API calls. Both subscriptions are
        /// removed because only one was attached and removing an unattached handler is a no-op; a
        /// handler left attached would be added again by the next request and then run twice.
        /// </summary>
        void OnFriendsGetFinished(List<string> ids)
        {
            DebugConsole.Log("FriendsGetFinished");

            _api.FriendsGetFinished -= OnFriendsGetFinished;
            _api.FriendsGetAppUsersFinished -= OnFriendsGetFinished;

            // The loader resolves the ids into user objects and reports through OnUserInfoLoaded
            // or OnUserInfoLoadingFailed.
            UserInfoLoader loader = new UserInfoLoader(_api, ids, MAX_USERS_PER_REQUEST);
            loader.UserInfoLoaded += OnUserInfoLoaded;
            loader.UserInfoLoadingFailed += OnUserInfoLoadingFailed;
            loader.StartLoading();
        }

        void OnUserInfoLoadingFailed(string obj)
        {
            // Cleared before reporting so a listener can start a new request.
            _requestInProgress = false;
            OnFriendsLoadingFailed(obj);
        }

        /// <summary>
        /// Stores resolved users under _loadingType. For INVITABLE_FRIENDS the batch is the full
        /// list if in-app users were already cached, otherwise the in-app list. Once both are
        /// cached, the invitable list is built as all friends minus in-app ids; for example, all =
        /// {a, b, c} and in-app = {b} give invitable = {a, c}. If a source list is still missing,
        /// the next API call starts while the busy flag stays set.
        /// </summary>
        void OnUserInfoLoaded(List<ISocialUser> users)
        {
            DebugConsole.Log("UserInfoLoaded");

            if (_loadingType == FriendsType.INVITABLE_FRIENDS)
            {
                DebugConsole.Log("UserInfoLoaded INVITABLE_FRIENDS");
                
                if (friendsCache.ContainsKey(FriendsType.INAPP_FRIENDS))
                {
                    friendsCache[FriendsType.ALL_FRIENDS] = users;
                }
                else
                {
                    friendsCache[FriendsType.INAPP_FRIENDS] = users;
                }

                if (friendsCache.ContainsKey(FriendsType.ALL_FRIENDS) &&
                    friendsCache.ContainsKey(FriendsType.INAPP_FRIENDS))
                {
                    HashSet<string> inAppFriendIds = new HashSet<string>();
                    foreach(var f in friendsCache[FriendsType.INAPP_FRIENDS])
                    {
                        inAppFriendIds.Add(f.Id);
                    }
                    friendsCache[FriendsType.INVITABLE_FRIENDS] = new List<ISocialUser>();

                    foreach (var f in friendsCache[FriendsType.ALL_FRIENDS])
                    {
                        if (!inAppFriendIds.Contains(f.Id))
                        {
                            friendsCache[FriendsType.INVITABLE_FRIENDS].Add(f);
                        }
                    }

                    _requestInProgress = false;
                    OnFriendsLoaded(friendsCache[FriendsType.INVITABLE_FRIENDS], _loadingType);
                    return;
                }

                if (friendsCache.ContainsKey(FriendsType.INAPP_FRIENDS))
                {
                    _api.FriendsGetFinished += OnFriendsGetFinished;
                    _api.FriendsGet();
                    return;
                }

                _api.FriendsGetAppUsersFinished += OnFriendsGetFinished;
                _api.FriendsGetAppUsers();

                return;
            }

            friendsCache[_loadingType] = users;
            // Cleared before OnFriendsLoaded, which goes on to LoadFriends and may call GetFriends
            // for the next missing type; with the flag still set that call would throw.
            _requestInProgress = false;
            OnFriendsLoaded(users, _loadingType);
        }

        /// <summary>
        /// Called by GetUserInfo when the cache can't answer. The callback and uid list are kept in
        /// fields for the handlers below, so only one such request can be tracked, which the busy
        /// flag enforces. The loader works on _api.Clone() rather than on _api itself.
        /// </summary>
        protected override void LoadUserInfo(List<string> uids, Action<List<UserActionResult>> cb)
        {
            if (_requestInProgress)
            {
                throw new ConcurrentCallException();
            }
            _requestInProgress = true;
            _userInfoLoadingCB = cb;
            _loadingUIDs = uids;
            UserInfoLoader loader = new UserInfoLoader(_api.Clone(), uids, 100);
            loader.UserInfoLoaded += OnLoadUserInfoLoaded;
            loader.UserInfoLoadingFailed += OnLoadUserInfoLoadingFailed;
            loader.StartLoading();
        }

        Action<List<UserActionResult>> _userInfoLoadingCB;
        List<string> _loadingUIDs;
        /// <summary>
        /// Reports every requested uid as failed, using placeholder users from CreateSocialUser, so
        /// the callback still gets one entry per uid.
        /// </summary>
        private void OnLoadUserInfoLoadingFailed(string obj)
        {
            _requestInProgress = false;
            List<UserActionResult> ua = new List<UserActionResult>();
            foreach (var uid in _loadingUIDs)
            {
                ua.Add(new UserActionResult(CreateSocialUser(uid), false));
            }
            _userInfoLoadingCB(ua);
        }

        /// <summary>
        /// Caches each loaded user by id, overwriting older entries, and reports it as succeeded.
        /// Null entries are skipped, so the callback list can be shorter than the requested uid
        /// list, with failed ids simply absent.
        /// </summary>
        private void OnLoadUserInfoLoaded(List<ISocialUser> obj)
        {
            _requestInProgress = false;
            List<UserActionResult> ua = new List<UserActionResult>();

            if (usersCache == null)
            {
                usersCache = new Dictionary<string, ISocialUser>();
            }

            foreach (var user in obj)
            {
                if (user == null)
                    continue;
                usersCache[user.Id] = user;

                ua.Add(new UserActionResult(user, true));
            }

            _userInfoLoadingCB(ua);
        }

        /// <summary>
        /// Hands the whole list and text to AppInviter; its single completion event carries
        /// per-user results and clears the busy flag.
        /// </summary>
        public override void InviteFriends(List<ISocialUser> friendsList, string text)
        {
            if (_api == null)
            {
                throw new Exception("Social manager not initted or not logged in");
            }

            if (_requestInProgress)
            {
                throw new ConcurrentCallException();
            }

            DebugConsole.Log("InviteFriends called");

            _requestInProgress = true;
            _invitingFriends = friendsList;

            AppInviter inviter = new AppInviter(_api, friendsList, text);
            inviter.AppInviteFinished += OnAppInviteFinished;
            inviter.Start();
        }

        private void OnAppInviteFinished(List<UserActionResult> obj)
        {
            _requestInProgress = false;
            OnFriendsInviteComplete(obj);
        }

        /// <summary>
        /// Same pattern as InviteFriends using NotificationSender; results reach NotificationSent
        /// listeners through the base OnNotificationSent.
        /// </summary>
        public override void SendNotification(List<ISocialUser> users, string text)
        {
            if (_api == null)
            {
                throw new Exception("Social manager not initted or not logged in");
            }

            if (_requestInProgress)
            {
                throw new ConcurrentCallException();
            }

            DebugConsole.Log("Send notification called");

            _requestInProgress = true;
            _notifyingUsers = users;

            NotificationSender sender = new NotificationSender(_api, users, text);
            sender.NotificationsSent += OnNotificationsSent;
            sender.Start();
        }

        private void OnNotificationsSent(List<UserActionResult> result)
        {
            _requestInProgress = false;
            OnNotificationSent(result);
        }

        /// <summary>
        /// Clears the friend lists only in the LOGGED_IN state and keeps usersCache; logout success
        /// is reported in every case, including when not logged in.
        /// </summary>
        public override void LogOut()
        {
            if (_state == ClientState.LOGGED_IN)
            {
                _state = ClientState.NOT_LOGGED_IN;

                friendsCache.Clear();
            }

            base.OnLogoutSuccess();
        }
    }
}
