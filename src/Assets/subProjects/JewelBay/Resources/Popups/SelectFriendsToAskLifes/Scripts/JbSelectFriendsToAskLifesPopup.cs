/*
 * After base setup, sets the request type to ask_life and only then requests the friend list.
 */
using SocialClientModule;
using UnityEngine;

namespace Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToAskLifes.Scripts
{
	public class JbSelectFriendsToAskLifesPopup : BaseSelectFriendsWithProgressPopup
	{
		protected override void Start()
		{
		    base.Start ();
		    ThisRequestType = "ask_life";
		    GetFriendsResult ();
		}
	}
}
