/*
 * Lists friends for ask_rum requests, relying on the base popup for loading and sending. It only
 * sets the request type before GetFriendsResult and fills each row with a wrapped pair of users
 * from UserList, using the same index mapping as the other friend popups.
 */
using Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToAskLifes.Scripts;
using UnityEngine;

public class PCSelectFriendsToAskValerianPopup : BaseSelectFriendsWithProgressPopup
{
	

	protected override void Start()
	{
		base.Start();

		ThisRequestType = "ask_rum";
		GetFriendsResult();
	}

	protected override void UpdateItemData(GameObject go, int wrapIndex, int realIndex)
	{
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
