/*
 * Guards a progress wipe behind typing the word delete. Each frame, Update swaps an active and a
 * disabled button according to the input, and OkButtonClick repeats the check before acting. When
 * online, it logs the player out of the social network if needed, then asks the server to delete
 * progress. Success clears local progress through ClearProgress, shows the done popup and closes
 * this one, while failure only logs. The social service and modules controller are fetched from
 * ComponentProvider on first use and cached.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.modules.utils.Json;
using Assets.modules.ServerApi;
using SocialClientModule;
using System;
using UnityEngine;

public class DeleteProgressConfirmPopup : BaseNGUIPopup
{
	private const string SettingsPopup = "SettingsPopup/pc_SettingsPopup";
	private const string DeleteProgressDonePopup = "SettingsPopup/deleteProgressDone";
	private const string NoInternetPopup = "SyncPopups/NoInternetPopup/pc_NoInternetPopup";
	
	[SerializeField]
	private ClearProgress clearProgress;
	[SerializeField]
	private GameObject BtnDisabled;
	[SerializeField]
	private GameObject BtnActivated;
	[SerializeField]
	private UIInput input;
	

	private UserInteractionServerApi serverApi;

	protected ISocialNetworkService social;

	private SocialClientModule.ISocialNetworkService Social
	{
		get
		{
			if (social == null)
			{
				social =
					(SocialClientModule.ISocialNetworkService)
						Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(
							typeof (SocialClientModule.ISocialNetworkService));
			}
			return social;
		}
	}

	private ModulesController modulesController;

	private ModulesController ModulesController
	{
		get
		{
			if (modulesController == null)
			{
				modulesController =
					(ModulesController)
						Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(
							typeof (ModulesController));
			}
			return modulesController;
		}
	}

	private void Start()
	{
		serverApi = (ComponentProvider.GetProviderComponent(typeof (BaseServerApiManager)) as BaseServerApiManager).GetServerApi(typeof (UserInteractionServerApi)) as UserInteractionServerApi;
	}

	private void Update()
	{
		// ToLower makes the match case-insensitive, so Delete or DELETE also show the active
		// button.
		if(input.value.ToLower() == "delete")
		{
			BtnActivated.SetActive(true);
			BtnDisabled.SetActive(false);
		}
		else
		{
			BtnActivated.SetActive(false);
			BtnDisabled.SetActive(true);
		}
	}

	public void CancelButtonClick()
	{
		onCloseButton();
	}
	
	public void OkButtonClick()
	{
		// Checked again here so a click acts only when the word matches, whichever button object
		// is showing.
		if(input.value.ToLower() != "delete")
			return;
		// Nothing happens without an assigned ClearProgress, since the success path needs it to
		// wipe local data.
		if (clearProgress == null)
			return;
		

		Singleton<PopupManager>.Instance.LockGui(true);
		if (Singleton<InternetReachabilityVerifier>.Instance != null &&
		    Singleton<InternetReachabilityVerifier>.Instance.status ==
		    InternetReachabilityVerifier.Status.NetVerified)
		{
			// The social logout happens before the delete request is issued.
			if (Social.IsLogIn)
				ModulesController.Logout();
			serverApi.DeleteUserProgressFromServer(OnSendRequestSuccess, OnSendRequestFailure);
		}
		else
			Singleton<PopupManager>.Instance.OpenPopup(NoInternetPopup);
		Singleton<PopupManager>.Instance.UnlockGui(true);
	}

	private void OnSendRequestSuccess(Assets.modules.utils.Json.JSONNode answer)
	{
		// Local progress is cleared only after the server answers with success.
		clearProgress.Clean(false);
		Singleton<PopupManager>.Instance.OpenPopup(DeleteProgressDonePopup);
		onCloseButtonWithOpenNewPopup();
	}

	private void OnSendRequestFailure(Assets.modules.ServerApi.ServerApiError error)
	{
		DebugConsole.Log(error.Description);
	}
}
