/*
 * Opens one shared name-input popup for either the player's or the panda's name, passing it a
 * localization key, a dialogue variable and a localized default. Awake shows the panda button only
 * once the user data holds the Panda_Name_set key.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class ChangeNamePopup : BaseNGUIPopup
{
	private const string popupResource = "SettingsPopup/nameInputPopup";
	private const string userNameLocKey = "input_your_name";
	private const string userNameName = "Name";
	private const string pandaLocKey = "input_panda_name";
	private const string pandaNameName = "Panda_Name";

	private const string defaultUserName = "PlayerName";
	private const string defaultPandaName = "PandaName";

	[SerializeField]
	private GameObject pandaButton;
	[SerializeField]
	private UIGrid grid;

	public void OnPandaNameClick()
	{
		// The callback casts the opened popup, so the prefab at popupResource must carry a
		// NameInputPopup component for Init to run.
		Singleton<PopupManager>.Instance.OpenPopup(popupResource, popup =>
			(popup as NameInputPopup).Init(pandaLocKey, pandaNameName, Localization.Get(defaultPandaName)));
	}

	public void OnUserNameClick()
	{
		Singleton<PopupManager>.Instance.OpenPopup(popupResource, popup =>
			(popup as NameInputPopup).Init(userNameLocKey, userNameName, Localization.Get(defaultUserName)));
	}

    protected override void Awake()
    {
        base.Awake();
        if (!UserDataBinder.Instance.HasKey("Panda_Name_set"))
		{
            pandaButton.SetActive(false);
            // Repositioning after each toggle lets the grid lay out again around the hidden or
            // shown button.
            grid.Reposition();
        }
        else
        {
            pandaButton.SetActive(true);
            grid.Reposition();
        }
    }
}
