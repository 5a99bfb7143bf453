/*
 * Turns off costly lobby effects on slow devices: waterfalls, the blicks and light objects, and
 * the map ground. A PlayerPrefs key that is present marks its feature as off. On the first run, a
 * performance level below a threshold presets these keys, and Start applies the stored keys after
 * five frames. LateUpdate averages FPS over windows of unscaled time and pauses while popups or
 * conversations are open. CheckFrames then turns off every remaining feature after a slow window,
 * or restores one feature after enough good windows in a row.
 */
using System.Collections;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class FXDisabler : MonoBehaviour
{
	#region Const

	/// <summary>
	/// Compared with PerformanceEstimater.GetLevel() only on the first run; a lower level presets
	/// the matching key.
	/// </summary>
	const int DISABLE_BLICKS_PARROTS = 150;
	const int DISABLE_WATERFALL_PARROTS = 150;
	const int DISABLE_WATERMAP_PARROTS = 80;
	/// <summary>
	/// Marks that the first-run estimate is done, so it never repeats.
	/// </summary>
	public const string CHECK_LOBBY_ELEMENTS = "checkLobbyElements";
	/// <summary>
	/// Only the presence of the key matters; its stored value is never read.
	/// </summary>
	public const string BLICKS_PREF = "lobbyBlicks";
	public const string WATERFALL_PREF = "lobbyWaterfalls";
	public const string WATERMAP_PREF = "lobbyWaterDisable";

	#endregion

	#region Fields

	[Header("Настройки Выключателя")]
	[SerializeField] int minTargetFPS = 30;
	/// <summary>
	/// Window length in unscaled seconds.
	/// </summary>
	[SerializeField] float timeToCheckFrames = 5f;
	/// <summary>
	/// Number of consecutive good windows needed to restore one feature.
	/// </summary>
	[SerializeField] int goodFramesToEnable = 10;

	[Header("Блики")]
	[Header("Поля Объектов")]
	[SerializeField] GameObject blicks;

	[SerializeField] GameObject light;

	[Header("Водопады")]
	[SerializeField] GameObject waterfalls;

	[Header("Зум камеры")]
	[SerializeField] float cameraMaxOrtSize = 8f;

	[SerializeField] float cameraDefaulMaxSize = 10.2f;
	/// <summary>
	/// Unscaled time accumulated since the last window boundary.
	/// </summary>
	float waitFrameTime;
	float time;
	float allFrames;
	bool allDisabled;
	public bool IsPaused { get; set; }
	float frameRate;
	int goodFramesCounter;
	/// <summary>
	/// When false, the next window is measured but not judged, so time spent paused, in a popup or
	/// in a conversation cannot trigger a change.
	/// </summary>
	bool frameCheck;

	PopupManager popupInstance;

	#endregion

	#region Prop

	LobbyMapController mapController
	{
		get { return (SceneComponentProvider.GetComponent(typeof(LobbyMapController))) as LobbyMapController; }
	}

	public bool IsShowAnim { get; set; }

	#endregion

	#region Unity Methods

	void Awake()
	{
		IsShowAnim = true;
	}

	IEnumerator Start()
	{
		popupInstance = Singleton<PopupManager>.Instance;

		if (!PlayerPrefs.HasKey (CHECK_LOBBY_ELEMENTS)) 
		{
			var level = PerformanceEstimater.GetLevel ();

			if (level < DISABLE_WATERFALL_PARROTS)
				PlayerPrefs.SetInt (WATERFALL_PREF, 1);

			if (level < DISABLE_BLICKS_PARROTS)
				PlayerPrefs.SetInt (BLICKS_PREF, 1);

			if (level < DISABLE_WATERMAP_PARROTS)
				PlayerPrefs.SetInt (WATERMAP_PREF, 1);
			
			PlayerPrefs.SetInt (CHECK_LOBBY_ELEMENTS, 1);

			PlayerPrefs.Save ();
		}

		yield return null;
		yield return null;
		yield return null;
		yield return null;
		yield return null;

		// Promo recording builds keep every effect on.
		if (!CustomBuildSettings.Instance.promoRecord)
		{
			DisableObjects();
		}
		IsPaused = false;
	}

	void LateUpdate()
	{
		if (popupInstance.popupCount > 0 || DialogueManager.IsConversationActive)
		{
			frameCheck = false;
			return;
		}

		waitFrameTime += Time.unscaledDeltaTime;

		if (waitFrameTime > timeToCheckFrames)
		{
			// Example: 150 frames over 5 s gives a frame rate of 30.
			frameRate = (Time.frameCount - allFrames) / (Time.unscaledTime - time);
			allFrames = Time.frameCount;
			time = Time.unscaledTime;

			waitFrameTime = 0f;
			if (frameCheck)
				CheckFrames(frameRate);
			frameCheck = true;
		}
	}

	#endregion

	#region Switch

	void CheckFrames(float frames)
	{
		// A window counts as good when it is less than 10 FPS below the target; with a target of
		// 60, 52 counts and 48 resets the counter. A target of -1 makes every window good.
		if (Application.targetFrameRate - frames < 10)
		{
			goodFramesCounter++;
			if (goodFramesCounter == goodFramesToEnable)
			{
				goodFramesCounter = 0;
				EnableObject();
			}
		}
		else
		{
			goodFramesCounter = 0;
		}
		// Both branches can fire in one window: with a target of 30 and a measured 25, the good
		// counter rises and features are also turned off.
		if (frames > minTargetFPS)
			return;

		if (!CustomBuildSettings.Instance.promoRecord)
		{
			DisableObject();
		}
	}

	#region Disable

	/// <summary>
	/// Turns off at once every feature whose key is absent and writes that key, so the choice
	/// survives restarts.
	/// </summary>
	void DisableObject()
	{
		if (!PlayerPrefs.HasKey(WATERFALL_PREF))
		{
			PlayerPrefs.SetInt (WATERFALL_PREF, 1);
			if (waterfalls != null)
				waterfalls.SetActive (false);
		}
		if (!PlayerPrefs.HasKey(BLICKS_PREF))
		{
			PlayerPrefs.SetInt (BLICKS_PREF, 1);
			DisableBlicks ();
		}
		if (!PlayerPrefs.HasKey(WATERMAP_PREF))
		{
			PlayerPrefs.SetInt (WATERMAP_PREF, 1);
			DisableGround ();
			allDisabled = true;
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Reapplies the stored keys at startup without changing them.
	/// </summary>
	void DisableObjects()
	{
		if (PlayerPrefs.HasKey(WATERFALL_PREF))
		{
			if (waterfalls != null)
				if (waterfalls != null) waterfalls.SetActive(false);
		}
		if (PlayerPrefs.HasKey(BLICKS_PREF))
			DisableBlicks ();
		if (PlayerPrefs.HasKey(WATERMAP_PREF))
			DisableGround ();
	}

	/// <summary>
	/// Restores one feature per call, in this order: ground, then blicks, then waterfalls, so three
	/// good streaks are needed to restore all of them.
	/// </summary>
	void EnableObject()
	{
		if (PlayerPrefs.HasKey(WATERMAP_PREF))
		{
			EnableGround();
			PlayerPrefs.DeleteKey(WATERMAP_PREF);
			allDisabled = false;
		}
		else if (PlayerPrefs.HasKey(BLICKS_PREF))
		{
			EnableBlicks();
			PlayerPrefs.DeleteKey(BLICKS_PREF);
			allDisabled = false;
		}
		else if (PlayerPrefs.HasKey(WATERFALL_PREF))
		{
			PlayerPrefs.DeleteKey(WATERFALL_PREF);
			if (waterfalls != null)
				waterfalls.SetActive(true);
		}
		PlayerPrefs.Save();
	}

	void DisableBlicks()
	{
		if (blicks != null)
			blicks.SetActive(false);
		if (light != null)
			light.SetActive(false);
	}

	void DisableGround()
	{
		if (mapController != null)
			mapController.DisableGround();
	}

	void EnableBlicks()
	{
		if (blicks != null)
			blicks.SetActive(true);
		if (light != null)
			light.SetActive(true);
	}

	void EnableGround()
	{
		if (mapController != null)
			mapController.EnableGround();
	}

	#endregion

	#endregion

	#region Inspector

	void RecountFPS()
	{
		// Marks every feature as on again without reactivating any objects, and doubles the window
		// length, for example from 5 s to 10 s.
		PlayerPrefs.DeleteKey(WATERFALL_PREF);
		PlayerPrefs.DeleteKey(BLICKS_PREF);
		PlayerPrefs.DeleteKey(WATERMAP_PREF);
		timeToCheckFrames *= 2f;
		allDisabled = false;
	}

	#endregion

	public void EnableSingleObject()
	{
	}

	public void DisableSingleObject()
	{
	}

	void OnApplicationPause(bool pauseStatus)
	{
		// Discards the window that spans the application pause.
		frameCheck = false;
	}
}
