/*
 * Lets the player send moves to friends. Setup fixes the request type to send_moves, filters the
 * results by outgoing requests and builds the views. Closing sends the request to MarkedUsers.
 * SendToAll sends it to UserList and MarkedUsers together, then calls the base close handler
 * directly, so the override's send to MarkedUsers does not run again.
 */
using System.Collections.Generic;
using Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToAskLifes.Scripts;
using SocialClientModule;
using System.Linq;
using UnityEngine;

namespace Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToGiveMoves.Scripts
{
	public class JbSelectFriendsToGiveMovesPopup : BaseFriendWithProgressPopup
	{
		public override void Setup (bool success, List<UserResult> userResults)
		{
			ThisRequestType = "send_moves";
			UserList = FilterUserDataByOutgoingRequest (userResults);
			SetViews();
		}

		private void SendRequests(List<SocialUserWithProgress> users)
		{
			var selectableFriends = new List<ISocialUser>();
			for (int i = 0; i < users.Count; i++) 
			{
				var user = users [i];
				selectableFriends.Add (user.User);
			}

			RequestController.SendRequest (ThisRequestType, selectableFriends, null); 
		}

		public override void onCloseButton()
		{
			SendRequests (MarkedUsers);
			base.onCloseButton();
		}

		public void SendToAll()
		{
			var list = new List<SocialUserWithProgress>(UserList.Count + MarkedUsers.Count);
			list.AddRange(UserList);
			list.AddRange(MarkedUsers);
			
			SendRequests (list);

			base.onCloseButton();
		}
	}
}
