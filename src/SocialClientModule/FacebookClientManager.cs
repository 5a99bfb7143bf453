using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.SocialClientModule;
using Assets.Scripts.SocialClientModule.Models;
using Facebook.Unity;
using UnityEngine;
#if UNITY_ANDROID || UNITY_IOS
using UnityEngine.Analytics;
#endif
using SocialClientModule.Helpers;
using SocialClientModule.Models;
using SocialClientModule.Requests;
using Time = UnityEngine.Time;

namespace SocialClientModule
{
	/// <summary>
	///     Факебук менеджер
	/// </summary>
	public class FacebookClientManager : BaseSocialClientManager
    {
        #region Constants

        private const string USER_PROFILE_FIELDS = "id,name,installed,gender,picture";

		#endregion
		#region Constructors

		public FacebookClientManager(bool friendsAllowed) {
			this.friendsAllowed = friendsAllowed;
		}

		#endregion

        #region Private Fields

        private bool friendsAllowed = false;
        private FacebookAppInfo _appInfo;
        private ISocialUser _user;
        private bool userDataLoaded;
        private List<ISocialUser> invitingFriends;
        private List<ISocialUser> notifyingFriends;
        private FriendsType loadingType;
        private bool isLoadingFriends;

		#endregion

		#region Events

		private static Action<FacebookGraphNode> bam;

        #endregion

        #region Facebook's callbacks

        private void DeleteFacebookGraphNode<T>(T node, ICollection<T> container)
        {
            container.Remove(node);
        }

        private static void OnHideUnity(bool isGameShown)
        {
            Time.timeScale = (isGameShown ? 1 : 0);
        }

        private void FacebookLogInSuccess()
		{
			User = new FacebookUser(Facebook.Unity.AccessToken.CurrentAccessToken.UserId);
            ((FacebookUser)User).GetActionCompleted += UserInfoLoaded;
            User.UpdateUserData();
			_appInfo = new FacebookAppInfo();
        }

        private void UserInfoLoaded(Dictionary<string, object> obj)
		{
            userDataLoaded = true;
            ((FacebookUser)User).GetActionCompleted -= UserInfoLoaded;
            this.OnLogInSuccess();
        }

        protected override void ClearClientData()
        {
			User.UpdateUserData();
			_appInfo.Get();

			InvitableFriends.Clear();
            ActiveRequests.Clear();
            base.ClearClientData();
		}

        private void FacebookEmailLogIn()
		{
			DebugConsole.Log("FacebookClientManager.Facebook Email login()");

			FB.LogInWithReadPermissions(new List<string> {"email"}, fbResult =>
			{
                DebugConsole.Log("LogInWithReadPermissions callback:: \n FB.IsloggedIn : " + FB.IsLoggedIn + " \n fbResult = " + fbResult.RawResult);

                if (FB.IsLoggedIn)
                {
					FacebookLogInSuccess();
				}
                else
                {
                    string errorText = fbResult != null && fbResult.Error != null ? fbResult.Error : "result.Error == null";

					OnLogInFailed(fbResult.Cancelled ? LoginFailReason.USER_CANCELLED : LoginFailReason.NETWORK_ERROR, errorText);
				}
			});
		}

        #endregion

        #region Requests methods

        private void CreateRequestList(Dictionary<string, object> dataSource)
        {
            if (dataSource == null) return;

            var request = new FacebookAppRequestObject();

            if (!request.Parse(dataSource)) return;

            request.DeleteActionCompleted += b =>
            {
                ActiveRequests.Remove(request);
            };

            ActiveRequests.Add(request);
        }

        #endregion

        #region POST in graph methods

        private void PostFacebookGraphNode(FacebookGraphNode node, Action<string> postEventAction, Dictionary<string, string> parameters = null)
		{
			var requestPermission = "publish_actions";
			foreach (var permission in Facebook.Unity.AccessToken.CurrentAccessToken.Permissions)
			{
				if (Equals(permission, requestPermission))
                {
                    node.PostActionCompleted += result =>
                    {
                        DebugConsole.Log("FB. GraphNode posting complete");
                        SendEvent(postEventAction, node.ObjectId);
                        GraphObjects.Remove(node);
                    };

					GraphObjects.Add(node);
					node.Post(parameters);
					return;
				}
			}

			FB.LogInWithPublishPermissions(new List<string> {"publish_actions"}, loginResult =>
			{
				var hasRequiredPermission = false;
				var requestPermission1 = "publish_actions";
				foreach (var permission in Facebook.Unity.AccessToken.CurrentAccessToken.Permissions)
				{
					if (Equals(permission, requestPermission1))
					{
						hasRequiredPermission = true;
						break;
					}
				}

				if (hasRequiredPermission)
                {
                    node.PostActionCompleted += result =>
                    {
                        DebugConsole.Log("FB. GraphNode posting complete");
                        SendEvent(postEventAction, node.ObjectId);
                        GraphObjects.Remove(node);
                    };

					GraphObjects.Add(node);
					node.Post(parameters);
				}
                else
                {
					SendEvent(postEventAction, string.Empty);
				}
				
			});
		}


		#endregion

		protected override void OnInitSuccess()
        {
            FacebookProxy.FBInitialized -= OnInitSuccess;

			base.OnInitSuccess();

			if (FB.IsLoggedIn)
			{
				FacebookLogInSuccess();
			}
		}

		public override void Init()
		{
			base.Init();

            userDataLoaded = false;
            Friends = new List<ISocialUser>();
			GraphObjects = new List<FacebookGraphNode>();
			InvitableFriends = new List<ISocialUser>();
            ActiveRequests = new List<FacebookAppRequestObject>();

            FacebookProxy.FBInitialized += OnInitSuccess;
            FacebookProxy.Init();
		}

		#region FB ACTIONS
		public void FacebookLikeAction(string fbLikeObject)
		{
			Application.OpenURL("https://www.facebook.com/plugins/like?href=" + Uri.EscapeDataString(fbLikeObject));
		}

        public void PostCustomStories(string actionType, Dictionary<string, string> objectParameters = null)
        {
            if (!IsInitComplete) return;

            PostFacebookGraphNode(new FacebookCustomStories(_appInfo.Namespace, actionType), CustomStoryPostComplete, objectParameters);
        }

        private void CustomStoryPostComplete(string object_id)
        {
            if (string.IsNullOrEmpty(object_id))
            {
                OnPostToUserPageFinished(false);
            }
            else
            {
                OnPostToUserPageFinished(true);
            }
        }

        /// <summary>
        /// Начинает запрос в приложений
        /// </summary>
        /// <param name="requestModel"></param>
        /// <param name="objectParameters"></param>
        public void SendAppRequest(RequestModel requestModel, Dictionary<string, string> objectParameters = null)
        {
            DebugConsole.Log("Sending App request");
            if (!IsInitComplete) return;

            var request = new AppRequest(requestModel);

            request.RequestComplete += node =>
            {
            };

            PostFacebookGraphNode(request, null, objectParameters);
        }

		#endregion

		public override void InviteFriends(List<ISocialUser> friendsList, string text)
		{
			if (friendsList == null || string.IsNullOrEmpty(text))
			{
				var resultList = new List<UserActionResult>();
				if (friendsList != null)
				{
					foreach (var user in friendsList)
					{
						resultList.Add(new UserActionResult(user, false));
					}
				}
				OnFriendsInviteComplete(resultList);
				return;
			}

			invitingFriends = friendsList;
			var m = new RequestModel
			{
				UsersList = GetFriends(friendsList),
				Message = text
			};
			PostFacebookGraphNode(new FacebookInviteRequest(m), FriendsInviteComplete);
		}

		private List<string> GetFriends(List<ISocialUser> socialUsers)
		{
			var returnList = new List<string>();

			for (int i = 0; i < socialUsers.Count; i++)
			{
				returnList.Add(socialUsers[i].Id);
			}

			return returnList;
		}

        private void FriendsInviteComplete(string id)
        {
            var resultList = new List<UserActionResult>();
            foreach (var user in invitingFriends)
            {
                resultList.Add(new UserActionResult(user, !string.IsNullOrEmpty(id)));
            }
            OnFriendsInviteComplete(resultList);
        }

        public override void SendNotification(List<ISocialUser> friendsList, string text)
        {
            notifyingFriends = friendsList;
			var m = new RequestModel
			{
				UsersList = GetFriends(friendsList),
				Message = text
			};
            PostFacebookGraphNode(new FacebookInviteRequest(m), FriendsNotificationComplete);
        }

        private void FriendsNotificationComplete(string id)
        {
            DebugConsole.Log("FB friends notification complete");

            var resultList = new List<UserActionResult>();
            foreach (var user in notifyingFriends)
            {
                resultList.Add(new UserActionResult(user, !string.IsNullOrEmpty(id)));
            }
            OnNotificationSent(resultList);
        }

        public override void LogIn()
		{
            if (FB.IsLoggedIn)
            {
                if (User == null)
                {
                    FacebookLogInSuccess();
				}
                else
                {
                    OnLogInSuccess();
                }

                return;
            }

            CoroutineRunner.ImmortalInstance.StartCoroutine(WaitForInitAndLogin());
		}

        private IEnumerator WaitForInitAndLogin()
        {
            while (!FB.IsInitialized)
            {
                yield return null;
            }
            FacebookEmailLogIn();
        }

        public override void LogOut()
		{
			DebugConsole.Log("FacebookClientManager LogOut");

			FB.LogOut();

            OnLogoutSuccess();
        }

        #region  Get User Full Data

        public override void GetFriends(FriendsType friendsType = FriendsType.INAPP_FRIENDS)
        {
            if (friendsCache.ContainsKey(friendsType))
            {
                OnFriendsLoaded(friendsCache[friendsType], friendsType);
                return;
            }

            if (friendsAllowed == false)
            {
                var friends = new List<ISocialUser>();
                friendsCache[friendsType] = friends;
                OnFriendsLoaded(friends, friendsType);
                return;
            }

			if (isLoadingFriends) throw new ConcurrentCallException();

			isLoadingFriends = true;

            Dictionary<string, string> paramDictionary = new Dictionary<string, string>();

            paramDictionary.Add("fields", USER_PROFILE_FIELDS);

            Dictionary<string, string> formDictionary = paramDictionary;

            loadingType = friendsType;

            switch (friendsType)
            {
                case FriendsType.INAPP_FRIENDS:
                    GetFriendsList("me/friends", formDictionary);
                    break;

                case FriendsType.INVITABLE_FRIENDS:
                    GetFriendsList("me/invitable_friends", formDictionary);
                    break;

                case FriendsType.ALL_FRIENDS:
                    if (friendsCache.ContainsKey(FriendsType.INAPP_FRIENDS))
                    {
                        GetFriendsList("me/invitable_friends", formDictionary);
                    }
                    else
                    {
                        GetFriendsList("me/friends", formDictionary);
                    }
                    break;
            }
        }

        private void OnFBFriendsLoaded(Dictionary<string, object> responseData)
        {
			isLoadingFriends = false;

            DebugConsole.Log("Received data from API: " + responseData);

            object data = null;
            if (responseData == null && loadingType != FriendsType.INVITABLE_FRIENDS
                && loadingType != FriendsType.ALL_FRIENDS)
            {
                OnFriendsLoadingFailed("No response data");
                return;
            }

            if (responseData != null 
                && !responseData.TryGetValue("data", out data) 
                && loadingType != FriendsType.INVITABLE_FRIENDS 
                && loadingType != FriendsType.ALL_FRIENDS)
            {
                OnFriendsLoadingFailed("No response data");
                return;
            }

            if (data == null)
            {
                if(loadingType == FriendsType.INVITABLE_FRIENDS || loadingType == FriendsType.ALL_FRIENDS)
                    data = new List<Dictionary<string, object >>();
            }

            if (data is ICollection == false)
            {
                OnFriendsLoadingFailed("Wrong response data");
                return;
            }

            var dataList = new List<ISocialUser>();
            var dictionaryList = new List<Dictionary<string, object>>();

            ICollection dataCollection = data as ICollection;
            foreach (var friend in dataCollection)
            {
                dictionaryList.Add(friend as Dictionary<string, object>);
            }

            foreach (var dictionary in dictionaryList)
            {
                try
                {
                    var user = new FacebookUser();
                    user.Parse(dictionary);
                    dataList.Add(user);
                }
                catch (NullReferenceException e)
                {
                    DebugConsole.Log("Null reference exception" + e.Message);
                }
                catch (KeyNotFoundException e)
                {
                    DebugConsole.Log("KeyNotFoundException" + e.Message);
                }
            }

            if (loadingType == FriendsType.ALL_FRIENDS)
            {
                if (friendsCache.ContainsKey(FriendsType.INAPP_FRIENDS) && friendsCache.ContainsKey(FriendsType.INVITABLE_FRIENDS))
                {
                    var allUsersList = new List<ISocialUser>();
                    allUsersList.AddRange(friendsCache[FriendsType.INVITABLE_FRIENDS]);
                    allUsersList.AddRange(friendsCache[FriendsType.INAPP_FRIENDS]);
                    friendsCache[FriendsType.ALL_FRIENDS] = allUsersList;
                }
                else // get the other loading type and call GetFriends function again
                {
                    if (friendsCache.ContainsKey(FriendsType.INAPP_FRIENDS))
                    {
                        friendsCache[FriendsType.INVITABLE_FRIENDS] = dataList;
                    }
                    else
                    {
                        friendsCache[FriendsType.INAPP_FRIENDS] = dataList;
                    }

                    GetFriends(FriendsType.ALL_FRIENDS);
                    return;
                }
            }
            else
            {
                friendsCache[loadingType] = dataList;
            }


            OnFriendsLoaded(friendsCache[loadingType], loadingType);
        }

        #region OLD FB user data retrieve

        private void GetFriendsList(string userId, Dictionary<string, string> parameters = null)
        {
            if (FB.IsLoggedIn == false)
            {
                isLoadingFriends = false;
                OnFriendsLoadingFailed("Not logged in");
                return;
            }

            FacebookSdkHelper.GetFacebookApiData(userId, OnFBFriendsLoaded, parameters);
        }
        #endregion

        #endregion

        #region Social actions

        /// <summary>
        /// Утсанавливает/снимет лайк с заданной публикации
        /// </summary>
        /// <param name="likeUrlObject"></param>
        public void Like(string likeUrlObject)
        {
            if (string.IsNullOrEmpty(likeUrlObject)) return;
            FacebookLikeAction(likeUrlObject);
        }

        #endregion

        public override ISocialUser CreateSocialUser(string uid){
			return new FacebookUser(uid);
		}

        public override void PostToUserPage(UserPagePost text)
        {
            PostCustomStories(text.text, text.parameters);
        }

		public override bool IsCapabilitySupported(SocialClientCapability cap)
        {
            if (cap == SocialClientCapability.POST_TO_PAGE) return true;

            return base.IsCapabilitySupported(cap);
        }

		#region Properties

		public override string AccessToken
        {
            get { return Facebook.Unity.AccessToken.CurrentAccessToken == null ? string.Empty : Facebook.Unity.AccessToken.CurrentAccessToken.TokenString; }
        }

		public override bool IsLogIn
	    {
		    get { return FB.IsLoggedIn && userDataLoaded; }
		}

		public List<ISocialUser> InvitableFriends { get; private set; }

		public List<ISocialUser> Friends { get; private set; }

		private List<FacebookGraphNode> GraphObjects { get; set; }

        public List<FacebookAppRequestObject> ActiveRequests { get; private set; }

        /// <summary>
        /// Возвращает значение, показывающее, была ли успешно проведена инициализация социальной сети.
        /// Этот показатель важен, так как при успешной инициализации доступ к некоторым данным становится доступным
        /// </summary>
        public override bool IsInitComplete
		{
			get
			{
				return FB.IsLoggedIn && _appInfo.IsAppInfoLoaded;
			}
		}

		private FacebookProxy FacebookProxy
		{
			get
			{
				return ComponentProvider.GetProviderComponent(typeof(FacebookProxy)) as FacebookProxy;
			}
		}

		public FacebookAppInfo ApplicationInfo => _appInfo;

		public override ISocialUser User
		{
			get
			{
				return _user;
			}

			protected set
			{
				if (value == null) return;
				this._user = value;
			}
		}

		public override string SocialNetworkTag => FB_NETWORK_TAG;

		#endregion
	}
}
