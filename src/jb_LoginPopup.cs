/*
 * A popup type exposing a login click handler with an empty body.
 */
using Assets.Modules.PopupManager;

	public class jb_LoginPopup : BaseNGUIPopup
	{
		public void OnLoginClick()
		{
		}
	}
