/*
 * With Russian as the language, the button opens the popup named by _popupName and sends the
 * opened event; otherwise it falls back to the base panel click.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class LobbyScrollSettingsPanel : ScrollSettingsPanel
{
	[Header("SettingsPopup")]
	[SerializeField]
	protected string _popupName;
	
	public override void OnButtonClick()
	{
		if(Localization.language == "Russian")
		{
			Singleton<PopupManager>.Instance.OpenPopup(_popupName, null);
			SendSettingsOpenedEvent();
		}
		else
		{
			base.OnButtonClick();
		}
	}
}
