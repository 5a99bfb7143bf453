/*
 * Provides the shared state and event plumbing for a social network client. Login, logout and init
 * outcomes, friend lists, invites, notifications and page posts are reported through C# events,
 * which the protected On... methods raise. Two caches are kept: friendsCache maps each FriendsType
 * to a list, and usersCache maps a user id to one shared user object. NormalizeFriendsCache uses
 * usersCache to make every list point at the same instance per id and to set IsAppInstalled. After
 * login, or after init when already logged in, LoadFriends requests invitable, in-app and all
 * friends in turn, and each result returns through OnFriendsLoaded, which calls LoadFriends again
 * until all three are cached.
 */
using System;
using System.Collections.Generic;

using Assets.Modules.utils;
using UnityEngine;

namespace SocialClientModule
{
    [System.Serializable]
    public abstract class BaseSocialClientManager : ISocialNetworkService
    {
        public const string OK_NETWORK_TAG = "ok";
        public const string VK_NETWORK_TAG = "vk";
        public const string FB_NETWORK_TAG = "fb";

        public abstract string SocialNetworkTag { get; }

        /// <summary>
        /// Builds a user object from an id alone; APISocialClientManager uses it for placeholder
        /// results when user info can't be loaded.
        /// </summary>
        public abstract ISocialUser CreateSocialUser(string uid);

        public virtual ISocialUser User { get; protected set; }

        protected bool isLogIn = false;

        public virtual bool IsLogIn
        {
            get { return isLogIn; }
            protected set { isLogIn = value; }
        }

        public virtual bool IsInitComplete { get; protected set; }

        /// <summary>
        /// Id-to-user map holding the canonical object per id; friend loading keeps the first
        /// object seen for an id, while LoadUserInfo results overwrite it.
        /// </summary>
        protected Dictionary<string, ISocialUser> usersCache;
        /// <summary>
        /// Friend lists per type, created by Init; GetCachedFriends reads it without a null check,
        /// so Init must run first.
        /// </summary>
        protected Dictionary<FriendsType, List<ISocialUser>> friendsCache;

        public event Action<bool, LoginFailReason, string> LoginCompleted;
        public event Action<bool, string> LogoutCompleted;
        public event Action<bool> InitCompleted;

        public event Action<List<ISocialUser>, FriendsType> FriendsListLoaded;
        public event Action<List<UserActionResult>> FriendsInviteComplete;
        public event Action<List<UserActionResult>> NotificationSent;
        public event Action<bool> PostToUserPageFinished;

        /// <summary>
        /// Both helpers invoke a delegate only when it is non-null, that is, when it has
        /// subscribers.
        /// </summary>
        protected void SendEvent(Action eventCallbck)
        {
            if (eventCallbck == null)
                return;

            eventCallbck();
        }

        protected void SendEvent<Y>(Action<Y> eventCallbck, Y eventArgs)
        {
            if (eventCallbck == null)
                return;

            eventCallbck(eventArgs);
        }

        /// <summary>
        /// Walks every cached list and replaces each user with the usersCache instance of the same
        /// id, or registers the user if the id is new, so a friend in several lists becomes one
        /// object. Example: if ALL and INAPP hold different objects for id x and usersCache already
        /// has the one from ALL, the INAPP slot is replaced by it. Only list elements are assigned
        /// inside the key loop, never dictionary entries, so enumerating Keys stays valid.
        /// </summary>
        protected void NormalizeFriendsCache()
        {
            if (friendsCache == null)
            {
                return;
            }

            if (usersCache == null)
            {
                usersCache = new Dictionary<string, ISocialUser>();
            }

            foreach (FriendsType type in friendsCache.Keys)
            {
                if (friendsCache[type] == null)
                    continue;

                for (int i = 0; i < friendsCache[type].Count; ++i)
                {
                    if (friendsCache[type][i] == null)
                        continue;

                    if (usersCache.ContainsKey(friendsCache[type][i].Id))
                    {
                        friendsCache[type][i] = usersCache[friendsCache[type][i].Id];
                    }
                    else
                    {
                        usersCache[friendsCache[type][i].Id] = friendsCache[type][i];
                    }
                }
            }

            // Invitable users are marked false first and in-app users true afterwards, so a shared
            // object ends up marked as installed.
            if (friendsCache.ContainsKey(FriendsType.INVITABLE_FRIENDS) && friendsCache[FriendsType.INVITABLE_FRIENDS] != null)
            {
                for (int i = 0; i < friendsCache[FriendsType.INVITABLE_FRIENDS].Count; ++i)
                {
                    if (friendsCache[FriendsType.INVITABLE_FRIENDS][i] == null)
                        continue;

                    friendsCache[FriendsType.INVITABLE_FRIENDS][i].IsAppInstalled = false;
                }
            }

            if (friendsCache.ContainsKey(FriendsType.INAPP_FRIENDS) && friendsCache[FriendsType.INAPP_FRIENDS] != null)
            {
                for (int i = 0; i < friendsCache[FriendsType.INAPP_FRIENDS].Count; ++i)
                {
                    if (friendsCache[FriendsType.INAPP_FRIENDS][i] == null)
                        continue;

                    friendsCache[FriendsType.INAPP_FRIENDS][i].IsAppInstalled = true;
                }
            }
        }

        protected virtual void ClearClientData()
        {
        }

        /// <summary>
        /// Registers new ids in usersCache, keeping existing entries, normalizes all lists, raises
        /// FriendsListLoaded, then calls LoadFriends to request the next missing type. Exceptions
        /// from listeners or from the next request are logged rather than propagated to the caller
        /// of this callback.
        /// </summary>
        protected virtual void OnFriendsLoaded(List<ISocialUser> friendList,
            FriendsType friendsType = FriendsType.ALL_FRIENDS)
        {
            try
            {
                if (usersCache == null)
                {
                    usersCache = new Dictionary<string, ISocialUser>();
                }

                foreach (var f in friendList)
                {
                    if (usersCache.ContainsKey(f.Id))
                        continue;
                    usersCache[f.Id] = f;
                }
                NormalizeFriendsCache();
                
                if (FriendsListLoaded != null)
                    FriendsListLoaded(friendList, friendsType);
                
                LoadFriends();
            }
            catch (Exception ex)
            {
                DebugConsole.Log(ex);
            }
        }

        protected virtual void OnFriendsLoadingFailed(string message)
        {
            // Clearing this ends the wait of anyone polling IsLoadingFriends. Failure is reported
            // as a null list tagged ALL_FRIENDS, whatever type failed.
            IsLoadingFriends = false;
            try
            {
                FriendsListLoaded(null, FriendsType.ALL_FRIENDS);
            }
            catch (Exception ex)
            {
                DebugConsole.Log(ex);
            }
        }

        protected virtual void OnLogoutSuccess()
        {
            // The raise sits inside try, so any exception here is logged rather than thrown; the
            // same holds for the other On... raisers below.
            try
            {
                LogoutCompleted(true, string.Empty);
            }
            catch (Exception ex)
            {
                DebugConsole.Log(ex);
            }
        }

        protected virtual void OnLogoutFailed(string errorMessage)
        {
            try
            {
                LogoutCompleted(false, errorMessage);
            }
            catch (Exception ex)
            {
                DebugConsole.Log(ex);
            }
        }

        protected virtual void OnInitSuccess()
        {
            // Set before InitCompleted is raised so listeners already see IsInitComplete true; if
            // the user is already logged in, the friend loading chain starts too.
            IsInitComplete = true;
            try
            {
                InitCompleted(true);
            }
            catch (Exception ex)
            {
                DebugConsole.Log(ex, false, null, LogType.Exception);
            }

            if (IsLogIn) LoadFriends();
        }

        protected virtual void OnInitFailed(string errorMessage = "")
        {
            IsInitComplete = false;
            try
            {
                InitCompleted(false);
            }
            catch (Exception ex)
            {
                DebugConsole.Log(ex);
            }
        }

        protected virtual void OnLogInSuccess()
        {
            DebugConsole.Log("BaseSocialClientManager.OnLogInSuccess()");
            try
            {
                // Data from any earlier session is dropped before listeners are told, so
                // LoadFriends below starts from empty caches and requests everything again.
                if (friendsCache != null)
                {
                    friendsCache.Clear();
                }

                if ( usersCache != null )
                {
                    usersCache.Clear();
                }

                TrackLogin();

                if (LoginCompleted != null)
                {
                    LoginCompleted(true, LoginFailReason.SUCCESS, null);
                }

                LoadFriends();
            }
            catch (Exception ex)
            {
                DebugConsole.Log(ex);
            }
        }

        /// <summary>
        /// Requests the first missing friend type in the order invitable, in-app, all. Each success
        /// comes back here through OnFriendsLoaded, so the chain repeats until all three are
        /// cached. In APISocialClientManager an invitable request also fills the in-app and all
        /// lists, so the next pass finds all three cached and ends.
        /// </summary>
        void LoadFriends()
        {
            IsLoadingFriends = true;

            if (GetCachedFriends(FriendsType.INVITABLE_FRIENDS) == null)
            {
                GetFriends(FriendsType.INVITABLE_FRIENDS);
                return;
            }

            if (GetCachedFriends(FriendsType.INAPP_FRIENDS) == null)
            {
                GetFriends(FriendsType.INAPP_FRIENDS);
                return;
            }

            if (GetCachedFriends(FriendsType.ALL_FRIENDS) == null)
            {
                GetFriends(FriendsType.ALL_FRIENDS);
                return;
            }

            // Cleared when all three types are cached; a failed load clears it in OnFriendsLoadingFailed.
            IsLoadingFriends = false;
        }

        /// <summary>
        /// Hook run by OnLogInSuccess after the caches are cleared and before LoginCompleted is
        /// raised; empty here.
        /// </summary>
        protected virtual void TrackLogin()
        {
        }

        /// <summary>
        /// Clears both caches so no data from an earlier session survives a failed login, then
        /// reports the reason.
        /// </summary>
        protected virtual void OnLogInFailed(LoginFailReason reason, string errorMessage = "")
        {
            if (friendsCache != null)
            {
                friendsCache.Clear();
            }

            if (usersCache != null)
            {
                usersCache.Clear();
            }

            if (LoginCompleted != null)
            {
                LoginCompleted(false, reason, errorMessage);
            }
        }

        public virtual void LogIn()
        {
        }

        public virtual void LogOut()
        {
        }

        /// <summary>
        /// Creates an empty friend cache; usersCache is created lazily the first time it is needed.
        /// </summary>
        public virtual void Init()
        {
            friendsCache =
                new Dictionary<FriendsType, List<ISocialUser>>();
        }

        public virtual void GetFriends(FriendsType friendsType = FriendsType.INAPP_FRIENDS)
        {
        }

        /// <summary>
        /// Returns null for an uncached type. A hit normalizes all lists first and returns the
        /// cached list itself, so changes made by the caller affect the cache.
        /// </summary>
        public virtual List<ISocialUser> GetCachedFriends(FriendsType friendsType = FriendsType.INAPP_FRIENDS)
        {
            if (friendsCache.ContainsKey(friendsType))
            {
                NormalizeFriendsCache();
                return friendsCache[friendsType];
            }
            return null;
        }

        public virtual void InviteFriends(List<ISocialUser> friendsList, string text)
        {
        }

        /// <summary>
        /// Default reports every user as not notified without any network call.
        /// </summary>
        public virtual void SendNotification(List<ISocialUser> users, string text)
        {
            List<UserActionResult> res = new List<UserActionResult>();

            foreach (var u in users)
            {
                var us = new UserActionResult();
                us.user = u;
                us.result = false;
                res.Add(us);
            }

            OnNotificationSent(res);
        }

        /// <summary>
        /// Answers from usersCache only when every uid is cached; if any one is missing, the whole
        /// list goes to LoadUserInfo. For example, uids {a, b} with only a cached reloads both. An
        /// empty uid list with an existing cache calls cb at once with an empty list; before any
        /// cache exists, every request goes to LoadUserInfo.
        /// </summary>
        public void GetUserInfo(List<string> uids, Action<List<UserActionResult>> cb)
        {
            if (usersCache != null)
            {
                bool cachedAll = true;

                foreach (var uid in uids)
                {
                    if (!usersCache.ContainsKey(uid))
                    {
                        cachedAll = false;
                        break;
                    }
                }

                if (cachedAll)
                {
                    List<UserActionResult> ua = new List<UserActionResult>();

                    foreach (var uid in uids)
                    {
                        ua.Add(new UserActionResult(usersCache[uid], true));
                    }
                    cb(ua);
                    return;
                }
            }

            LoadUserInfo(uids, cb);
        }

        /// <summary>
        /// Default does nothing, so the callback is never invoked unless a subclass overrides it.
        /// </summary>
        protected virtual void LoadUserInfo(List<string> uids, Action<List<UserActionResult>> cb)
        {
        }

        /// <summary>
        /// Default reports every capability as unsupported.
        /// </summary>
        public virtual bool IsCapabilitySupported(SocialClientCapability cap)
        {
            return false;
        }

        protected void OnFriendsInviteComplete(List<UserActionResult> l)
        {
            try
            {
                if (FriendsInviteComplete != null)
                    FriendsInviteComplete(l);
            }
            catch (Exception ex)
            {
                DebugConsole.Log(ex);
            }
        }

        protected void OnNotificationSent(List<UserActionResult> l)
        {
            try
            {
                if (NotificationSent != null)
                    NotificationSent(l);
            }
            catch (Exception ex)
            {
                DebugConsole.Log(ex);
            }
        }

        /// <summary>
        /// Default posts nothing and reports failure.
        /// </summary>
        public virtual void PostToUserPage(UserPagePost text)
        {
            try
            {
                if (PostToUserPageFinished != null)
                    PostToUserPageFinished(false);
            }
            catch (Exception ex)
            {
                DebugConsole.Log(ex);
            }
        }

        protected void OnPostToUserPageFinished(bool res)
        {
            try
            {
                if (PostToUserPageFinished != null)
                    PostToUserPageFinished(res);
            }
            catch (Exception ex)
            {
                DebugConsole.Log(ex);
            }
        }

        public virtual string AccessToken
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// True from the start of LoadFriends until all three types are cached or a load fails;
        /// UserProgressController waits on it before reading friends.
        /// </summary>
        public bool IsLoadingFriends
        {
            get; private set;
        }

        /// <summary>
        /// Default reports failure to the callback when one is given.
        /// </summary>
        public virtual void GroupsJoin(string groupId, Action<bool> callback = null)
        {
            if (callback != null)
                callback(false);
        }
    }

    public class UserPagePost
    {
        public string text;
        public List<AppImageLink> images;
        public Dictionary<string, string> parameters;

        protected UserPagePost() { }

        /// <summary>
        /// Keeps the given text, images and parameters references as they are.
        /// </summary>
        public UserPagePost(string t, List<AppImageLink> i, Dictionary<string, string> p)
        {
            text = t;
            images = i;
            parameters = p;
        }
    }
}
