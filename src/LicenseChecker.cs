/*
 * Closes the app on two checks started in Start. A remote build check quits unless the server
 * answers exactly the quoted text OK. An install-age check quits once more than turnOffAfter whole
 * days have passed since install.
 */
using System.Collections;
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using UnityEngine;

public class LicenseChecker : MonoBehaviour, NetworkRequest.NetworkRequestResiver
{
	private const string URL = "http://editor-admin.example";
	[SerializeField] private string buildId;
	private NetworkRequestManager _networkRequestManager;
	private NetworkRequestManager networkRequestManager
	{
		get
		{
			if (_networkRequestManager == null)
			{
				_networkRequestManager = NetworkRequestManager.getInstance();
			}

			return _networkRequestManager;
		}
	}

	[SerializeField]
	private bool turnOffInvalidBuild = true;
	[Header("Через сколько дней после инсталла отключать приложение")][SerializeField]
	private int turnOffAfter = 10;

	private void Start()
	{
		if (turnOffInvalidBuild)
		{
			// A failed request also quits, through onFailureRequest.
			networkRequestManager.getNetworkRequestInstance().send(URL + string.Format("/build/check?id={0}", buildId), null, this);
		}
		// Zero turns the install-age check off.
		if (turnOffAfter != 0)
		{
			StartCoroutine(CheckDays());
		}
	}
	
	private IEnumerator CheckDays()
	{
		while(!Singleton<UserProfileController>.Instance.UserProfile.ModelLoaded)
		{
			yield return null;
		}
		
		var installDate = Singleton<UserProfileController>.Instance.UserProfile.AppInstallDate;
		
		// Counts whole days in local time: 10 days 23 hours counts as 10, so with the default of
		// 10 the app quits from day 11.
		var diff = System.DateTime.Now.Subtract(installDate).Days;
		
		if (diff > turnOffAfter)
		{
			Quit();
		}
	}

	public void onSuccessRequest(NetworkRequest request, string answer)
	{
		// The reply must include the surrounding quote marks.
		if (answer != "\"OK\"")
		{
			Quit();
		}
	}

	public void onFailureRequest(NetworkRequest request, NetworkRequest.NetworkRequestError error)
	{
		Quit();
	}

	private void Quit()
	{
		Application.Quit();
	}
}
