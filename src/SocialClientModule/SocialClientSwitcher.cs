/*
 * Presents one ISocialNetworkService to the rest of the program and forwards every call and
 * property to a replaceable inner client. The constructor and SwitchClient attach private handlers
 * to the seven client events the switcher itself declares. Each handler re-raises the same event
 * from the switcher, so code subscribed to the switcher keeps receiving events after the inner
 * client changes. Events the old client raises after SwitchClient are not forwarded.
 */
using System;
using System.Collections.Generic;

namespace SocialClientModule
{
    class SocialClientSwitcher : ISocialNetworkService {

        /// <summary>
        /// This field must be non-null, because the constructor subscribes to its events straight
        /// away.
        /// </summary>
        private ISocialNetworkService client;

        public event Action<bool, LoginFailReason, string> LoginCompleted;
        public event Action<bool, string> LogoutCompleted;
        public event Action<bool> InitCompleted;
        public event Action<List<ISocialUser>, FriendsType> FriendsListLoaded;
        public event Action<List<UserActionResult>> FriendsInviteComplete;
        public event Action<List<UserActionResult>> NotificationSent;
        public event Action<bool> PostToUserPageFinished;

        /// <summary>
        /// Each property reads the current client at call time, so its value follows SwitchClient
        /// at once.
        /// </summary>
        public ISocialUser User
        {
            get
            {
                return client.User;
            }
        }

        public bool IsLogIn {
            get { return client.IsLogIn; }
        }

        public string SocialNetworkTag
        {
            get { return client.SocialNetworkTag; }
        }

        public string AccessToken
        {
            get { return client.AccessToken; }
        }
        
        public bool IsLoadingFriends 
        {
			get { return client.IsLoadingFriends; }
        }

        public void LogIn() 
        {
			client.LogIn();            
        }

        public void LogOut() 
        {
			client.LogOut();
        }

        public void Init()
        {
            client.Init();
        }

		public void GetFriends(FriendsType friendsType = FriendsType.INAPP_FRIENDS)
        {
			client.GetFriends(friendsType);
        }

        public List<ISocialUser> GetCachedFriends(FriendsType friendsType = FriendsType.INAPP_FRIENDS)
        {
            return client.GetCachedFriends(friendsType);
        }

        public void InviteFriends(List<ISocialUser> friendsList, string text)
        {
            client.InviteFriends(friendsList, text);
        }  

        public void SendNotification(List<ISocialUser> users, string text)
        {
            client.SendNotification(users, text);
        }

        public void PostToUserPage(UserPagePost message)
        {
			client.PostToUserPage(message);
        }

        /// <summary>
        /// The callback goes straight to the client and is not tied to the switcher's
        /// subscriptions, so a callback handed over before a switch stays with the old client.
        /// </summary>
        public void GetUserInfo(List<string> uids, Action<List<UserActionResult>> cb)
        {
            client.GetUserInfo(uids, cb);
        }
        
        /// <summary>
        /// Must be paired with UnsubscribeFromEvents on the same client. Subscribing twice to one
        /// client would re-raise each of its events twice.
        /// </summary>
        private void SubscribeToEvents()
        {
            client.LoginCompleted += OnClientLoginCompleted;
            client.LogoutCompleted += OnClientLogoutCompleted;
            client.InitCompleted += OnClientInitCompleted;
            client.FriendsListLoaded += OnClientFriendListLoaded;
            client.FriendsInviteComplete += OnClientFriendsInviteComplete;
            client.NotificationSent += OnClientNotificationSent;
            client.PostToUserPageFinished += OnClientPostToUserPageFinished;
        }

        private void OnClientPostToUserPageFinished(bool obj)
        {
            // Each forwarder checks for subscribers, so a client event with no listener on the
            // switcher is dropped.
            if (PostToUserPageFinished != null)
                PostToUserPageFinished(obj);
        }

        private void OnClientNotificationSent(List<UserActionResult> obj)
        {
            if (NotificationSent != null)
                NotificationSent(obj);
        }

        private void OnClientFriendsInviteComplete(List<UserActionResult> obj)
        {
            if (FriendsInviteComplete != null)
                FriendsInviteComplete(obj);
        }

        /// <summary>
        /// Returns the current inner client. A reference held by the caller keeps pointing to the
        /// old client after SwitchClient.
        /// </summary>
        internal ISocialNetworkService GetClient()
        {
            return client;
        }

        private void OnClientFriendListLoaded(List<ISocialUser> arg1, FriendsType arg2)
        {
            if (FriendsListLoaded != null)
                FriendsListLoaded(arg1, arg2);
        }

        private void OnClientInitCompleted(bool obj)
        {
            if (InitCompleted != null)
                InitCompleted(obj);
        }

        private void OnClientLogoutCompleted(bool arg1, string arg2)
        {
            if (LogoutCompleted != null)
                LogoutCompleted(arg1, arg2);
        }

        private void OnClientLoginCompleted(bool arg1, LoginFailReason arg2, string arg3)
        {
            if (LoginCompleted != null)
                LoginCompleted(arg1, arg2, arg3);
        }
        
        public SocialClientSwitcher(ISocialNetworkService client)
        {
            this.client = client;
            SubscribeToEvents();
        }

        private void UnsubscribeFromEvents()
        {
            client.LoginCompleted -= OnClientLoginCompleted;
            client.LogoutCompleted -= OnClientLogoutCompleted;
            client.InitCompleted -= OnClientInitCompleted;
            client.FriendsListLoaded -= OnClientFriendListLoaded;
            client.FriendsInviteComplete -= OnClientFriendsInviteComplete;
            client.NotificationSent -= OnClientNotificationSent;
            client.PostToUserPageFinished -= OnClientPostToUserPageFinished;
        }

        public bool IsCapabilitySupported(SocialClientCapability cap)
        {
            return client.IsCapabilitySupported(cap);
        }

        /// <summary>
        /// Unlike the other members this one is virtual, so a subclass can route group joins
        /// differently.
        /// </summary>
        public virtual void GroupsJoin(string groupId, Action<bool> callback = null)
        {
            client.GroupsJoin(groupId, callback);
        }

        public void SwitchClient(ISocialNetworkService newClient)
        {
            // Order matters: detaching must use the old client before the field is overwritten.
            // Otherwise the old client would keep feeding the switcher's events and the detach
            // would hit the new client. A null newClient throws in SubscribeToEvents after the old
            // client is already detached.
            UnsubscribeFromEvents();
            client = newClient;
            SubscribeToEvents();
        }
    }
}
