/*
 * Lists in-app friends so the player can ask them for lives. Start sets the request type, and
 * GetFriendsResult then polls the social proxy's cache every 0.1 until a list appears or the popup
 * is destroyed. The received list is wrapped with progress and sorted. Friends who already have an
 * outgoing ask_life request are flagged and passed through AlreadyMarkedFriendsAction, and the
 * result becomes UserList, which fills the scroll rows two users at a time. The action buttons
 * send ask_life to marked friends who have the app installed.
 */
using Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToAskLifes.Scripts;
using UnityEngine;

public class PCSelectFriendsToAskLifesPopup : BaseSelectFriendsWithProgressPopup
{
	[Header("Попап, который вызывается при закрытии")]
	[SerializeField]
	private string closePopup;

	private string sendRequest = "ask_life";

	protected override void Start()
	{
		base.Start();

		// Set before GetFriendsResult, because FriendsListRecieved filters outgoing requests by
		// ThisRequestType.
		ThisRequestType = sendRequest;
		GetFriendsResult();
	}

	protected override void GetFriendsResult()
	{
		base.GetFriendsResult();

		TryGetCachedFriends();
	}

	private void TryGetCachedFriends()
	{
		// Unity's overloaded equality is true for a destroyed object, so the retry chain ends once
		// the popup is gone.
		if (this == null)
			return;

		var cachedFriends = SocialLogicProxy.GetCachedFriends(SocialClientModule.FriendsType.INAPP_FRIENDS);
		if (cachedFriends != null)
		{
			FriendsListRecieved(cachedFriends, SocialClientModule.FriendsType.INAPP_FRIENDS);
			return;
		}

		Assets.Modules.utils.CoroutineRunner.Instance.DelayedCall(TryGetCachedFriends, 0.1f, true);
	}

	private void FriendsListRecieved(System.Collections.Generic.List<SocialClientModule.ISocialUser> socialUsers, SocialClientModule.FriendsType friendsType)
	{
		// Removes Setup and this handler from the loading events, so that later events stop
		// reaching this popup whichever path delivered the list.
		UnsubscribeFromGettingFriends();

		// A null list leaves the view untouched, while an empty list hides the scroll view.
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
			// Friends are flagged by matching User.Id against the to field of each matching
			// outgoing request.
			if (userIdList.Contains(friend.User.Id))
				friend.AlreadyMarked = true;
		}

		userWithProgressList = AlreadyMarkedFriendsAction(userWithProgressList);

		// AlreadyMarkedFriendsAction may return an empty list; that case is handled like having no
		// friends.
		if (userWithProgressList.Count == 0)
		{
			OnNoFriends();
			return;
		}

		SaveFriendsAndSetViews(userWithProgressList);
	}

	private void UnsubscribeFromGettingFriends()
	{
		UserProgressController.UserResultsLoaded -= Setup;
		SocialLogicProxy.FriendsListLoaded -= FriendsListRecieved;
	}

	private void OnNoFriends()
	{
		if (ScrollView == null)
			return;
		ScrollView.gameObject.SetActive(false);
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

	protected override void UpdateItemData(GameObject go, int wrapIndex, int realIndex)
	{
		// The row index is negated and doubled to find the first user of the row's pair, then
		// wrapped into range. For example, with 5 users, realIndex -3 becomes 3, then 6, then 1,
		// so the row's views show users 1 and 2. UserList must be non-empty, because its count is
		// a divisor.
		realIndex *= -1;

		var views = go.GetComponentsInChildren<Assets.subProjects.JewelBay.ui.popups.Resources.Popups.Friends.Scripts.UpdatableFriendView>();

		realIndex *= 2;
		realIndex = (realIndex % UserList.Count + UserList.Count) % UserList.Count;
		realIndex--;
		foreach (var view in views)
		{
			realIndex++;
			// Wrapped inside the row too, so with an odd user count the last row's second view
			// reads from the start of the list.
			view.User = UserList[realIndex % UserList.Count];
		}
	}

	public override void OnActionButton()
	{
		// Does nothing when CheckInternet fails.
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
		// Only marked friends with the app installed receive ask_life.
		requestController.SendRequest(sendRequest, installedAppList);

        // The popup closes right after sending.
        onCloseButton();

    }

	/// <summary>
	/// Sends to the marked friends bound to the current views and removes each from view, leaving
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
			RemoveFriendInView(updatableFriendView);
			if (updatableFriendView.User.User.IsAppInstalled)
				installedAppList.Add(updatableFriendView.User.User);
			else
				uninstalledAppList.Add(updatableFriendView.User.User);
		}

		var requestController = (SocialClientModule.SocialRequestController) Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(SocialClientModule.SocialRequestController));
		requestController.SendRequest(sendRequest, installedAppList);

	}

}
