/*
 * Lists all friends so the player can send them lives. Start first records the current Unix time
 * under a PlayerPrefs key, then loads friends by polling the social proxy's cache for ALL_FRIENDS
 * every 0.1 until a list appears or the popup is destroyed. Friends with an outgoing ask_invite
 * request are flagged and passed through AlreadyMarkedFriendsAction before the list becomes
 * UserList. Sending splits the marked friends by whether the app is installed: those with it get
 * send_life, and the rest get ask_invite with the you_gave_life_to_get! message key.
 */
using Assets.modules.utils;
using Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToAskLifes.Scripts;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class PCSelectFriendsToGiveLifesPopup : BaseSelectFriendsWithProgressPopup
{
	private string _prefSendLifeName = "SendLifeToFriendsShowDate";
	private string sendRequest = "send_life";
	private string askRequest = "ask_invite";

	protected override void Start()
	{
		base.Start();
		var unixTime = TimeUtils.GetUnixTimeStamp();
		PlayerPrefs.SetInt(_prefSendLifeName, unixTime);
		// PlayerPrefs.Save writes the timestamp to disk now rather than leaving it for a later
		// save.
		PlayerPrefs.Save();
		// The type to match is ask_invite rather than send_life, so only earlier invite requests
		// flag friends.
		ThisRequestType = askRequest;
		GetFriendsResult();
	}

	protected override void GetFriendsResult()
	{
		base.GetFriendsResult();

		TryGetCachedFriends();
	}

	private void TryGetCachedFriends()
	{
		// Unity's overloaded equality is true for a destroyed object, so polling stops once the
		// popup is gone.
		if (this == null)
			return;

		var cachedFriends = SocialLogicProxy.GetCachedFriends(SocialClientModule.FriendsType.ALL_FRIENDS);
		if (cachedFriends != null)
		{
			FriendsListRecieved(cachedFriends, SocialClientModule.FriendsType.ALL_FRIENDS);
			return;
		}

		Assets.Modules.utils.CoroutineRunner.Instance.DelayedCall(TryGetCachedFriends, 0.1f, true);
	}

	private void FriendsListRecieved(System.Collections.Generic.List<SocialClientModule.ISocialUser> socialUsers, SocialClientModule.FriendsType friendsType)
	{
		// Both loading handlers are removed first, so later loading events stop reaching this
		// popup.
		UnsubscribeFromGettingFriends();

		// OnNoFriends has an empty body here, so an empty list leaves the view as it was.
		if (socialUsers == null)
			return;

		if (socialUsers.Count == 0)
		{
			OnNoFriends();
			return;
		}

		var userWithProgressList = new System.Collections.Generic.List<SocialUserWithProgress>();

		for (int i = 0; i < socialUsers.Count; i++)
		{
			var socialUser = socialUsers[i];
			userWithProgressList.Add(new SocialUserWithProgress(socialUser));
		}

		userWithProgressList = SortUserList(userWithProgressList);

		var outRequestList = RequestController.OutgoingRequests;
		var userIdList = new System.Collections.Generic.List<string>();
		for (int i = 0; i < outRequestList.Count; i++)
		{
			var item = outRequestList[i];
			if (item.requestType == ThisRequestType)
				userIdList.Add(item.to);
		}

		if (userIdList.Count == 0)
		{
			SaveFriendsAndSetViews(userWithProgressList);
			return;
		}

		for (int i = 0; i < userWithProgressList.Count; i++)
		{
			var friend = userWithProgressList[i];
			// Friends are flagged by matching User.Id against the to field of each outgoing
			// ask_invite.
			if (userIdList.Contains(friend.User.Id))
				friend.AlreadyMarked = true;
		}

		userWithProgressList = AlreadyMarkedFriendsAction(userWithProgressList);
	
		// AlreadyMarkedFriendsAction may return an empty list, which ends here without touching
		// the views.
		if (userWithProgressList.Count == 0)
		{
			OnNoFriends();
			return;
		}

		SaveFriendsAndSetViews(userWithProgressList);
	}

	private void SaveFriendsAndSetViews(System.Collections.Generic.List<SocialUserWithProgress> users)
	{
		// Stored before SetViews and UpdateCounter, because UpdateItemData indexes into UserList
		// while rows are filled.
		UserList = users;

		var countMarked = 0;
		for (int i = 0; i < UserList.Count; i++)
		{
			var item = UserList[i];
			if (item.Marked)
				countMarked++;
		}
		Debug.Log("Marked : " + countMarked);

		SetViews();

		UpdateCounter();
	}


	private void UnsubscribeFromGettingFriends()
	{
		UserProgressController.UserResultsLoaded -= Setup;
		SocialLogicProxy.FriendsListLoaded -= FriendsListRecieved;
	}

	private void OnNoFriends()
	{
	}

	public override void OnActionButton()
	{
		if (!CheckInternet())
			return;

		System.Collections.Generic.List<SocialClientModule.ISocialUser> uninstalledAppList = new System.Collections.Generic.List<SocialClientModule.ISocialUser>();
		System.Collections.Generic.List<SocialClientModule.ISocialUser> installedAppList = new System.Collections.Generic.List<SocialClientModule.ISocialUser>();

		for (int i = 0; i < UserList.Count; i++)
		{
			var item = UserList[i];
			if (!item.Marked)
				continue;
			if (item.User.IsAppInstalled)
				installedAppList.Add(item.User);
			else
				uninstalledAppList.Add(item.User);
		}

		Debug.Log("Marked : " + uninstalledAppList.Count + installedAppList.Count);

		var requestController =
			(SocialClientModule.SocialRequestController) Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(SocialClientModule.SocialRequestController));
		requestController.SendRequest(sendRequest, installedAppList);
		requestController.SendRequest(askRequest, uninstalledAppList, null, "you_gave_life_to_get!");

        // The popup closes only after both requests have been handed to the controller.
        onCloseButton();

    }

	/// <summary>
	/// Sends to the marked friends bound to the current views and removes each from view, keeping
	/// the popup open.
	/// </summary>
	public void OnSingleActionButton()
	{
		if (!CheckInternet())
			return;

		System.Collections.Generic.List<SocialClientModule.ISocialUser> uninstalledAppList = new System.Collections.Generic.List<SocialClientModule.ISocialUser>();
		System.Collections.Generic.List<SocialClientModule.ISocialUser> installedAppList = new System.Collections.Generic.List<SocialClientModule.ISocialUser>();

		foreach (var updatableFriendView in UpdatableFriendViews)
		{
			if(updatableFriendView == null || updatableFriendView.User == null || !updatableFriendView.User.Marked)
				continue;
			// The User is read before the view is removed, because RemoveFriendInView rebinds the
			// view to another user.
			if (updatableFriendView.User.User.IsAppInstalled)
				installedAppList.Add(updatableFriendView.User.User);
			else
				uninstalledAppList.Add(updatableFriendView.User.User);
			RemoveFriendInView(updatableFriendView);
		}

		var requestController = (SocialClientModule.SocialRequestController) Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(SocialClientModule.SocialRequestController));
		requestController.SendRequest(sendRequest, installedAppList);
		requestController.SendRequest(askRequest, uninstalledAppList, null, "you_gave_life_to_get!");

	}

	protected override void UpdateItemData(GameObject go, int wrapIndex, int realIndex)
	{
		// The row index is negated, doubled and wrapped to find the pair's first user. For
		// example, with 4 users, realIndex 1 becomes -1, then -2, then (-2 % 4 + 4) % 4 = 2, so
		// the views show users 2 and 3. UserList must be non-empty, because its count is a
		// divisor.
		realIndex *= -1;

		var views = go.GetComponentsInChildren<Assets.subProjects.JewelBay.ui.popups.Resources.Popups.Friends.Scripts.UpdatableFriendView>();

		realIndex *= 2;
		realIndex = (realIndex % UserList.Count + UserList.Count) % UserList.Count;
		realIndex--;
		foreach (var view in views)
		{
			realIndex++;
			view.User = UserList[realIndex % UserList.Count];
		}
	}

}
