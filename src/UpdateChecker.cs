using System;
using System.Collections;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.modules.utils.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Asks the asset server for the lowest app version still allowed to play. An older app must be
/// updated from the store: the preloader shows the update popup instead of going on. When the
/// check fails no update is required.
/// </summary>
public class UpdateChecker : MonoBehaviour
{
	public enum CheckerState
	{
		idle,
		gettingInfo,
		checkedOk,
		checkFailed
	}

	private const string CONFIG_FILE_NAME = "updateConfig.txt";
	private const string MINIMAL_VERSION_KEY = "minimalVersion";

	[SerializeField]
	private string updatePopup = "UpdatePopup/pc_UpdatePopup";

	private Coroutine checking;

	public CheckerState State { get; private set; }

	public bool IsUpdateRequired { get; private set; }

	public void StartChecking()
	{
		if (State == CheckerState.gettingInfo)
			return;

		State = CheckerState.gettingInfo;
		checking = StartCoroutine(Check());
	}

	public void AbortChecking()
	{
		if (checking != null)
			StopCoroutine(checking);
		checking = null;
		State = CheckerState.idle;
	}

	public void DisplayNotification()
	{
		Singleton<PopupManager>.Instance.OpenPopup(updatePopup);
	}

	private IEnumerator Check()
	{
		UnityWebRequest www = UnityWebRequest.Get(CustomBuildSettings.Instance.assetServerUrl + "/" + CONFIG_FILE_NAME);
		yield return www.SendWebRequest();

		checking = null;
		if (www.isNetworkError || www.isHttpError)
		{
			State = CheckerState.checkFailed;
			yield break;
		}

		try
		{
			JSONNode config = JSON.Parse(www.downloadHandler.text);
			Version minimalVersion = new Version((string)config[MINIMAL_VERSION_KEY]);
			IsUpdateRequired = new Version(Application.version) < minimalVersion;
			State = CheckerState.checkedOk;
		}
		catch (Exception e)
		{
			DebugConsole.Log("update config is not valid: " + e.Message, LogType.Warning);
			State = CheckerState.checkFailed;
		}
	}
}
