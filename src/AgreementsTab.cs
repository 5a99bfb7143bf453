/*
 * Backs the settings tab's agreement and data buttons. Two buttons open fixed pages in the
 * browser. The two data actions first require InternetReachabilityVerifier to report NetVerified,
 * and show the no-internet popup otherwise. The export path asks the server API for user info
 * while the GUI is locked, then opens the returned path against the API host. The delete path only
 * opens a confirmation popup. Start must have run before UnloadMyData, since it resolves the
 * server API that call uses.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.modules.utils.Json;
using Assets.modules.ServerApi;
using UnityEngine;

public class AgreementsTab : MonoBehaviour
{
	private const string TermsOfUseUrl = "http://studio.example/terms";
	private const string PrivacyPoliceUrl = "http://studio.example/privacy";
	private const string DeleteDataPopup = "SettingsPopup/deleteDataConfim";
	private const string NoInternetPopup = "SyncPopups/NoInternetPopup/pc_NoInternetPopup";
	private UserInteractionServerApi serverApi;

	private void Start()
	{
		// The API is looked up once through the provider's BaseServerApiManager and kept for
		// UnloadMyData.
		serverApi = ((ComponentProvider.GetProviderComponent(typeof (Assets.modules.ServerApi.BaseServerApiManager)) as Assets.modules.ServerApi.BaseServerApiManager).GetServerApi(typeof (UserInteractionServerApi)) as UserInteractionServerApi);
	}

	private void OnSendRequestSuccess(Assets.modules.utils.Json.JSONNode answer)
	{
		// The url field is joined to GetHostUrl with no separator added, so host "h/" and url "x"
		// give "h/x".
		var urlLink = answer["url"];
		var url = serverApi.GetHostUrl();
		// Releases the lock taken in UnloadMyData before the browser opens.
		Singleton<PopupManager>.Instance.UnlockGui();
		Application.OpenURL(url + (string)urlLink);
	}

	private void OnSendRequestFailure(Assets.modules.ServerApi.ServerApiError error)
	{
		DebugConsole.Log(error.Description);
		// Failure only logs and unlocks, so the player sees no popup.
		Singleton<PopupManager>.Instance.UnlockGui();
	}

	public void TermsOfUseClick()
	{
		Application.OpenURL(TermsOfUseUrl);
	}

	public void PrivacyPolice()
	{
		Application.OpenURL(PrivacyPoliceUrl);
	}

	public void UnloadMyData()
	{
		// A missing verifier instance counts as offline.
		if (Singleton<InternetReachabilityVerifier>.Instance != null &&
			Singleton<InternetReachabilityVerifier>.Instance.status ==
			InternetReachabilityVerifier.Status.NetVerified)
		{
			serverApi.GetUserInfoFromServer(OnSendRequestSuccess, OnSendRequestFailure);
			// The GUI stays locked until one of the two callbacks unlocks it.
			Singleton<PopupManager>.Instance.LockGui();
		}
		else
			Singleton<PopupManager>.Instance.OpenPopup(NoInternetPopup);
	}

	public void DeleteMyData()
	{
		if (Singleton<InternetReachabilityVerifier>.Instance != null &&
			Singleton<InternetReachabilityVerifier>.Instance.status ==
			InternetReachabilityVerifier.Status.NetVerified)
			Singleton<PopupManager>.Instance.OpenPopup(DeleteDataPopup);
		else
			Singleton<PopupManager>.Instance.OpenPopup(NoInternetPopup);
	}
}
