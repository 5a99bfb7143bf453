/*
 * Base for popups where several friends are ticked and sent a request of ThisRequestType. Each
 * user's Marked flag lives on the SocialUserWithProgress entries in UserList. UpdateFriendView,
 * SelectAll and OnActionButton read and change those flags, and the counter shows marked over
 * total. The popup also swaps online and offline panels by login state, and logs in or out from a
 * button, reloading the Lobby after a successful login. CheckInternet gates actions on verified
 * connectivity.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.subProjects.JewelBay.Resources.Popups.Friends.Scripts;
using Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToGiveMoves.Scripts;
using Assets.subProjects.JewelBay.ui.popups.Resources.Popups.Friends.Scripts;
using Assets.subProjects.JewelBay.ui.popups.Resources.Popups.MessagePopup.Scripts;
using GameSettingsModule;
using SceneLoader;
using SocialClientModule;
using UnityEngine;

namespace Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToAskLifes.Scripts
{
	public class BaseSelectFriendsWithProgressPopup : BaseFriendWithProgressPopup
	{

		[SerializeField] 
		protected UILabel CounterLabel;

		[SerializeField] 
		protected UIToggle SelectAllToggle;
		
		/// <summary>
		/// Tracks the last select-all state; unticking any single friend clears it.
		/// </summary>
		protected bool AllMarked;
		/// <summary>
		/// Guards SelectAll so that its first call after creation changes nothing.
		/// </summary>
		protected bool Started;
		
		[SerializeField]
		[Header("Варианты в зависимости он логина юзера")]
		protected GameObject socialOffline;

		[SerializeField]
		protected GameObject socialOnline;

		protected ISocialNetworkService socialNetwork;
		protected ModulesController modulesController;
		/// <summary>
		/// Network tag passed to Login when the popup's login button is used.
		/// </summary>
		protected string networkTag = "fb";

		protected string noInternetPopup = "MessagePopup/pc_MessagePopup";
		protected string noInternetString = "network_fb_error";
		
		/// <summary>
		/// One-shot handler for UserResultsLoaded. On failure it returns without touching UserList;
		/// otherwise it keeps only users without an outgoing request of ThisRequestType, then
		/// builds the views and counter.
		/// </summary>
		public override void Setup(bool success, List<UserResult> userResults)
		{
			UserProgressController.UserResultsLoaded -= Setup;
			
			if (!success)
				return;

			UserList = FilterUserDataByOutgoingRequest(userResults, ThisRequestType);

			SetViews();
			UpdateCounter();
		}
		
		/// <summary>
		/// socialNetwork must be resolved before CheckSocialConnect reads its login state.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			socialNetwork = (ISocialNetworkService) ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));
			modulesController = (ModulesController) ComponentProvider.GetProviderComponent(typeof(ModulesController));

			CheckSocialConnect();
		}

		/// <summary>
		/// Toggles the session: logs in with networkTag when logged out, otherwise logs out. Only
		/// the login path subscribes to completion, so panels are not refreshed here after a
		/// logout.
		/// </summary>
		public void OnFacebookButtonClick()
		{
			if (!socialNetwork.IsLogIn)
			{
				// The handler is attached before Login is called, so its completion reaches
				// OnSessionOperationCompleted.
				modulesController.SessionOperationCompleted += OnSessionOperationCompleted;
				modulesController.Login(false, networkTag);
			}
			else
			{
				modulesController.Logout();
			}
		}

		private void OnSessionOperationCompleted(bool success)
		{
			// One-shot: the handler detaches itself before acting, so each login click is handled
			// once.
			modulesController.SessionOperationCompleted -= OnSessionOperationCompleted;

			if (success)
			{
				CheckSocialConnect();

				SceneLoaderManager loader =
					ComponentProvider.GetProviderComponent(typeof(SceneLoaderManager)) as SceneLoaderManager;
				// Reloads the Lobby after login, unless a scene load is already in progress or no
				// loader is registered.
				if (loader != null && !loader.IsLoading)
					GameSceneLoader.GetInstance().LoadSceneAndWaitForSync(GameScenes.Lobby, false);
			}
		}

		protected void CheckSocialConnect()
		{
			// Both panels must be assigned; otherwise neither is changed.
			if (socialOnline == null || socialOffline == null)
				return;

			if (socialNetwork.IsLogIn)
			{
				socialOnline.SetActive(true);
				socialOffline.SetActive(false);
			}
			else
			{
				socialOnline.SetActive(false);
				socialOffline.SetActive(true);
			}
		}
		
		/// <summary>
		/// Drops users whose AlreadyMarked is set, preserving order.
		/// </summary>
		protected override List<SocialUserWithProgress> AlreadyMarkedFriendsAction(List<SocialUserWithProgress> users)
		{
			List<SocialUserWithProgress> filteredUsers = new List<SocialUserWithProgress>();
			for (int i = 0; i < users.Count; i++)
			{
				SocialUserWithProgress socialUserWithProgress = users[i];
				if (!socialUserWithProgress.AlreadyMarked)
					filteredUsers.Add(socialUserWithProgress);
			}
			return filteredUsers;
		}
		
		/// <summary>
		/// Returns true only when reachability is NetVerified. Otherwise it opens the message popup
		/// with the localized noInternetString and returns false. The callback treats the opened
		/// popup as a JbMessagePopup.
		/// </summary>
		protected bool CheckInternet()
		{
			if (Singleton<InternetReachabilityVerifier>.Instance.status == InternetReachabilityVerifier.Status.NetVerified)
				return true;

			Singleton<PopupManager>.Instance.OpenPopup(noInternetPopup, p =>
			{
				(p as JbMessagePopup).Setup(Localization.Get(noInternetString), null);
			});
			
			return false;
		}
		
		/// <summary>
		/// Flips the user's Marked flag. Unticking while select-all is on clears AllMarked and the
		/// toggle. Ticking the last unticked user does not set AllMarked back on.
		/// </summary>
		protected override void UpdateFriendView(UpdatableFriendView friendView)
		{
			SocialUserWithProgress socialUserWithProgress = friendView.User;
			socialUserWithProgress.Marked = !socialUserWithProgress.Marked;

			if (!socialUserWithProgress.Marked)
			{
				if (AllMarked)
				{
					AllMarked = false;
					if (SelectAllToggle != null)
						SelectAllToggle.value = false;
				}
			}
			
			UpdateCounter();
		}

		/// <summary>
		/// Shows marked over total; for example, 3 ticked out of 8 users gives "3/8". Nothing is
		/// written when the label or the list is missing.
		/// </summary>
		protected void UpdateCounter()
		{
			if (CounterLabel != null && UserList != null)
			{
				int marked = 0;
				for (int i = 0; i < UserList.Count; i++)
				{
					SocialUserWithProgress socialUserWithProgress = UserList[i];
					if (socialUserWithProgress.Marked)
						marked += 1;
				}

				CounterLabel.text = $"{marked}/{UserList.Count}";
			}
		}

		/// <summary>
		/// Sends one request covering every ticked user and then closes the popup. With none ticked
		/// it returns and the popup stays open.
		/// </summary>
		public virtual void OnActionButton()
		{
			List<ISocialUser> socialUsers = new List<ISocialUser>();
			for (int i = 0; i < UserList.Count; i++)
			{
				SocialUserWithProgress social = UserList[i];
				if (social.Marked)
					socialUsers.Add(social.User);
			}
			
			if (socialUsers.Count == 0)
				return;
			
			DebugConsole.Log("Marked : " + socialUsers.Count);
			
			SocialRequestController socialRequestController = (SocialRequestController)ComponentProvider.GetProviderComponent(typeof(SocialClientModule.SocialRequestController));
			socialRequestController.SendRequest(ThisRequestType, socialUsers, null, null);
			
			// The base. call runs the base class's close directly, so overrides of onCloseButton
			// in subclasses are not run here.
			base.onCloseButton();
		}

		/// <summary>
		/// After the first call, each call inverts AllMarked, applies it to every user and view,
		/// and refreshes the counter. For example, 4 users with AllMarked false all become ticked
		/// and the counter reads "4/4".
		/// </summary>
		public virtual void SelectAll()
		{
			if (!Started)
			{
				Started = true;
				return;
			}
			
			AllMarked = !AllMarked;

			if (UserList != null)
			{
				foreach (SocialUserWithProgress social in UserList)
				{
					DebugConsole.Log("Marked");
					social.Marked = AllMarked;
				}
			}
			
			foreach (UpdatableFriendView updatableFriendView in UpdatableFriendViews)
			{
				if (updatableFriendView != null)
					updatableFriendView.UpdateToggle(AllMarked);
			}
			
			UpdateCounter();
		}
		
		
	}
}
