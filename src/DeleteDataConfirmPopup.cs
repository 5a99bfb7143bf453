/*
 * Confirms deleting the user's data on the server. Yes checks connectivity, sends the delete
 * request and locks the GUI. On success it unlocks, opens the done popup and closes this one; on
 * failure it logs and unlocks, leaving this popup open for another try. No returns to the settings
 * popup. Start must run first so the server API is resolved.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.modules.utils.Json;
using Assets.modules.ServerApi;
using UnityEngine;

public class DeleteDataConfirmPopup : BaseNGUIPopup
{
	private const string SettingsPopup = "SettingsPopup/pc_SettingsPopup";
	private const string DeleteDataDonePopup = "SettingsPopup/deleteDataDone";
	private const string NoInternetPopup = "SyncPopups/NoInternetPopup/pc_NoInternetPopup";
	private UserInteractionServerApi serverApi;

	private void Start()
	{
		serverApi = (ComponentProvider.GetProviderComponent(typeof (BaseServerApiManager)) as BaseServerApiManager).GetServerApi(typeof (UserInteractionServerApi)) as UserInteractionServerApi;
	}

	public void NoButtonClick()
	{
		// The settings popup is opened first, then this one closes through the variant used when
		// another popup follows.
		Singleton<PopupManager>.Instance.OpenPopup(SettingsPopup);
		onCloseButtonWithOpenNewPopup();
	}

	public void YesButtonClick()
	{
		// A missing verifier counts as offline; then only the no-internet popup opens and this one
		// stays.
		if (Singleton<InternetReachabilityVerifier>.Instance != null &&
			Singleton<InternetReachabilityVerifier>.Instance.status ==
			InternetReachabilityVerifier.Status.NetVerified)
		{
			serverApi.DeleteUserInfoFromServer(OnSendRequestSuccess, OnSendRequestFailure);
			Singleton<PopupManager>.Instance.LockGui();
		}
		else
			Singleton<PopupManager>.Instance.OpenPopup(NoInternetPopup);
	}

	private void OnSendRequestSuccess(Assets.modules.utils.Json.JSONNode answer)
	{
		Singleton<PopupManager>.Instance.UnlockGui();
		Singleton<PopupManager>.Instance.OpenPopup(DeleteDataDonePopup);
		onCloseButtonWithOpenNewPopup();
	}

	private void OnSendRequestFailure(Assets.modules.ServerApi.ServerApiError error)
	{
		DebugConsole.Log(error.Description);
		Singleton<PopupManager>.Instance.UnlockGui();
	}
}
