/*
 * Same flow as the ask-lives popup, with request type ask_rum set after base.Start and before the
 * friend list is requested.
 */
using Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToAskLifes.Scripts;

namespace Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToAskValerian.Scripts
{
	public class jb_SelectFriendsToAskValerianPopup : BaseSelectFriendsWithProgressPopup
	{
		protected override void Start()
		{
		    base.Start ();
		    ThisRequestType = "ask_rum";
		    GetFriendsResult ();
		}
	}
}
