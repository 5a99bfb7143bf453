/*
 * Lets the player give lives to friends. Start stamps the current Unix time into PlayerPrefs, sets
 * the request type to the ask-invite value and polls the social service for its cached full friend
 * list. The received list is wrapped, sorted, and marked wherever an outgoing request of the
 * current type already targets that friend. It then passes through AlreadyMarkedFriendsAction and
 * is stored in UserList before the views and counter are built. Both action buttons split marked
 * friends by whether the app is installed, sending a send-life request to those who have it and an
 * ask-invite request to the rest.
 */
using System.Collections.Generic;
using Assets.modules.utils;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToAskLifes.Scripts;
using Assets.subProjects.JewelBay.ui.popups.Resources.Popups.Friends.Scripts;
using SocialClientModule;
using UnityEngine;

namespace Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToGiveLifes.Scripts
{
	public class jb_SelectFriendsToGiveLifesPopup: BaseSelectFriendsWithProgressPopup
	{
		public const string _prefSendLifeName = "SendLifeToFriendsShowDate";

		private ISocialNetworkService _social;

		private string sendRequest = "send_life";
		private string askRequest = "ask_invite";

		protected override void Start()
		{
			base.Start();

			_social = (ISocialNetworkService)ComponentProvider.GetProviderComponent (typeof(ISocialNetworkService));

			int unixTimestamp = Assets.modules.utils.TimeUtils.GetUnixTimeStamp();
			// Overwritten each time the popup starts, so the key holds the time of the latest
			// opening.
			PlayerPrefs.SetInt(_prefSendLifeName, unixTimestamp);
			PlayerPrefs.Save();

			// ThisRequestType, not sendRequest, drives the matching in FriendsListRecieved, so
			// only earlier ask-invite requests mark friends as already handled.
			ThisRequestType = askRequest;
			GetFriendsResult ();
		}

		/// <summary>
		/// Polls every 0.1 s until the social service has cached the friend list or the popup is
		/// destroyed.
		/// </summary>
		protected override void GetFriendsResult () 
		{
			base.GetFriendsResult ();

			TryGetCachedFriends ();
		}

		private void TryGetCachedFriends ()
		{
			// UnityEngine.Object equality reports a destroyed component as null, which ends the
			// chain of delayed calls.
			if (this == null)
				return;

			var cache = _social.GetCachedFriends (SocialClientModule.FriendsType.ALL_FRIENDS);
			if (cache != null) {
				FriendsListRecieved(cache, SocialClientModule.FriendsType.ALL_FRIENDS);
			} else {
				CoroutineRunner.Instance.DelayedCall (TryGetCachedFriends, 0.1f);
			}
		}

		private void FriendsListRecieved(List<ISocialUser> socialUsers, FriendsType friendsType) 
		{
			UnsubscribeFromGettingFriends ();

			// A null list leaves the popup unchanged. An empty one goes to OnNoFriends, which does
			// nothing, so no views are built.
			if (socialUsers == null) {
				return;
			}

			if (socialUsers.Count == 0) 
			{
				OnNoFriends();
				return;
			}

			var usersWithBasicDatas = new List<SocialUserWithProgress>();
			for (int i = 0; i < socialUsers.Count; i++) 
			{
				var user = socialUsers [i];
				usersWithBasicDatas.Add (new SocialUserWithProgress(user));
			}

			usersWithBasicDatas = SortUserList(usersWithBasicDatas);
			
			// Example: with ThisRequestType ask_invite, outgoing ask_invite requests to A and B
			// and a send_life request to C give requestsIds [A, B].
			var requests = RequestController.OutgoingRequests;
			var requestsIds = new List<string>();
			for (int i = 0; i < requests.Count; i++) 
			{
				var request = requests[i];

				if (request.requestType == ThisRequestType) 
				{
					requestsIds.Add (request.to);
				}
			}

			// With no matching requests, both the marking loop and AlreadyMarkedFriendsAction are
			// skipped.
			if (requestsIds.Count == 0) 
			{
				SaveFriendsAndSetViews(usersWithBasicDatas);
				return;
			}

			for (int i = 0; i < usersWithBasicDatas.Count; i++) 
			{
				var userWithBasicData = usersWithBasicDatas [i];
				if (requestsIds.Contains(userWithBasicData.User.Id)) 
				{
					userWithBasicData.AlreadyMarked = true;
				}
			}

			usersWithBasicDatas = AlreadyMarkedFriendsAction (usersWithBasicDatas);
			if (usersWithBasicDatas.Count == 0) 
			{
				OnNoFriends();
				return;
			}
			SaveFriendsAndSetViews(usersWithBasicDatas);
		}

		private void SaveFriendsAndSetViews(List<SocialUserWithProgress> users)
		{
			UserList = users;

			int marked = 0;
			for (int i = 0; i < UserList.Count; i++) {
				var user = UserList [i];
				if (user.Marked) 
				{
					marked++;
				}
			}
			Debug.Log ("Marked : " + marked);
			
			SetViews ();
			UpdateCounter ();
		}


		private void UnsubscribeFromGettingFriends()
		{
			UserProgressController.UserResultsLoaded -= Setup;
			_social.FriendsListLoaded -= FriendsListRecieved;
		}

		private void OnNoFriends()
		{ 
		}

		/// <summary>
		/// Only marked entries of UserList are sent. After both requests the popup closes through
		/// the base close handler.
		/// </summary>
		public override void OnActionButton()
		{
			var notInstalledUsers = new List<ISocialUser>();
			var installedUsers = new List<ISocialUser>();

			for (int i = 0; i < UserList.Count; i++) 
			{
				var user = UserList [i];
				if (!user.Marked) {
					continue;
				}

				if (user.User.IsAppInstalled) 
				{
					installedUsers.Add(user.User);
				} 
				else 
				{
					notInstalledUsers.Add(user.User);
				}
			}
			
			Debug.Log ("Marked : " + notInstalledUsers.Count + installedUsers.Count);
			var controller = (SocialRequestController)ComponentProvider.GetProviderComponent (typeof(SocialRequestController));

			controller.SendRequest (sendRequest, installedUsers, null);
			controller.SendRequest (askRequest, notInstalledUsers, null, "you_gave_life_to_get!");

			base.onCloseButton();
		}

		/// <summary>
		/// Works from the views instead of UserList. Null views and views without a user are
		/// skipped, each marked friend's view is removed, and the popup stays open.
		/// </summary>
		public void OnSingleActionButton()
		{
			var installed_users = new List<ISocialUser>();
			var not_installed_users = new List<ISocialUser>();

			foreach (UpdatableFriendView socialUser in UpdatableFriendViews) 
			{
				if (socialUser == null) {
					continue;
				}

				if (socialUser.User == null) {
					continue;
				}

				if (!socialUser.User.Marked) {
					continue;
				}

				if (socialUser.User.User.IsAppInstalled) 
				{
					installed_users.Add(socialUser.User.User);
				} 
				else 
				{
					not_installed_users.Add(socialUser.User.User);
				}

				RemoveFriendInView (socialUser);
			}
			
			var controller = (SocialRequestController)ComponentProvider.GetProviderComponent (typeof(SocialRequestController));
			
			controller.SendRequest (sendRequest, installed_users, null);
			controller.SendRequest (askRequest, not_installed_users, null, "you_gave_life_to_get!");
		}
	}
}
