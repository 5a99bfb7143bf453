/*
 * A quest popup button whose Click is ignored while a conversation is running or any popup is
 * already open; otherwise the base PopupButton click runs.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.JewelBay.lobby.Controls.Buttons;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class QuestPopupButton : PopupButton
{

	public override void Click()
	{
		if (DialogueManager.IsConversationActive)
		{
			return;
		}
		if (Singleton<PopupManager>.Instance.popupCount > 0) {
			return;
		}
		base.Click();
	}
}
