/*
 * Blends the lobby between day and night using a progress value, where 0 is full day and 1 is full
 * night. Each progress value is interpolated into the configured material colors, the scene light,
 * the ambient light, registered containers and runtime materials, and the map's water and ground.
 * On start it waits for the iso field controller, picks day or night from quest states, stores the
 * choice in a Lua variable and applies it at once. SetDay and SetNight animate progress over a
 * duration, then update IsDay and raise DayStarted or NightStarted.
 */
using System.Collections.Generic;
using Assets.Scripts.Lobby;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using System.Collections;
using Assets.Modules.utils.singletone;
using System;


public class FXController : MonoBehaviour 
{
	/// <summary>
	/// Lua variable holding the day state; it is written at startup and requested again during a
	/// conversation when a transition ends.
	/// </summary>
	public const string DAY_VARIABLE_NAME = "IsDay";

	[SerializeField] private Light lightSource;
	/// <summary>
	/// Each entry's named color property is interpolated from dayColor to nightColor; entries with
	/// a null material are skipped.
	/// </summary>
	[SerializeField] MaterialColorSettings[] materials;

	[Header ("Colors")]
	[SerializeField] Color objectsDayTint;
	[SerializeField] Color objectsNightTint;

	[Header ("Water params")]
	[SerializeField] float waterDayGloss;
	[SerializeField] float waterNightGloss;
	[SerializeField] float waterDaySpec;
	[SerializeField] float waterNightSpec;

	[Header ("Light params")]
	[SerializeField] float lightDayIntensity;
	[SerializeField] float lightNightIntensity;
	[SerializeField] Color lightDayColor;
	[SerializeField] Color lightNightColor;
	[SerializeField] Color giAmbientLightDay;
	[SerializeField] Color giAmbientLightNight;

	[Header ("Ground params")]
	[SerializeField] float desatureDay;
	[SerializeField] float desatureNight;

	[Serializable] public struct MaterialColorSettings
	{
		public Material material;
		public string colorPropertyName;
		public Color dayColor;
		public Color nightColor;
	}

	public event Action DayStarted;
	public event Action NightStarted;

	private static FXController instance;
	/// <summary>
	/// Every container receives each progress value; the HashSet ignores repeated registration.
	/// </summary>
	private HashSet<DisablingObjectsContainer> disablingObjects = new HashSet<DisablingObjectsContainer>();
	private HashSet<Material> runtimeMaterials = new HashSet<Material>();
	/// <summary>
	/// If any of these quests is Active at startup, the scene starts at night, subject to the
	/// catamaran check below.
	/// </summary>
	private List<string> NightOnActive = new List<string>{ "2_location_start_clone_0", "start_new_day3", "start_new_day4", "start_new_day5", "start_new_day6", "start_new_day8", "start_new_day9","start_new_day10"};

	/// <summary>
	/// Looked up again on each access and may be null, which SetDayTime checks before touching the
	/// map.
	/// </summary>
	private LobbyMapController mapController
	{
		get { return (SceneComponentProvider.GetComponent(typeof(LobbyMapController))) as LobbyMapController; }
	}

	/// <summary>
	/// Changes only when a transition coroutine finishes, so during a transition it still reports
	/// the previous state.
	/// </summary>
	private bool isDay = true;
	public bool IsDay
	{
		get
		{
			return isDay;
		}
		private set
		{
			isDay = value;
		}
	}

	public Color isoObjectsTint
	{
		get
		{
			return ( IsDay ? objectsDayTint : objectsNightTint);
		}
	}

	public static FXController Instance
	{
		get
		{
			// Unity's overloaded bool test treats a destroyed instance as false, so a fresh
			// FindObjectOfType search runs; the result is null if no controller exists.
			if(!instance)
			{
				instance = FindObjectOfType<FXController>();
			}

			return instance;
		}
	}

	void Start () 
	{
		StartCoroutine(WaitAndDay());
		IsDay = true;
	}

	IEnumerator WaitAndDay()
	{
		// Polls once per frame until initialization finishes, because the map effects are applied
		// right after this loop.
		while (!Assets.Scripts.Lobby.IsoFieldController.Instance.Initialized)
			yield return null;
		
		bool isDay = true;

		for (int i = 0; i < NightOnActive.Count; i++)
		{
			if (QuestLog.GetQuestState(NightOnActive[i]) == QuestState.Active)
			{
				isDay = false;
				break;
			}
		}

		// Example: a listed quest is Active, rideCatamaran is Abandoned and start_new_day7 is not,
		// so it stays night; any other combination switches back to day.
		if (!isDay)
		{
			isDay = !(QuestLog.GetQuestState ("rideCatamaran") == QuestState.Abandoned &&
			   QuestLog.GetQuestState ("start_new_day7") != QuestState.Abandoned);
		}

		DialogueLua.SetVariable(DAY_VARIABLE_NAME,isDay);
		var isDayResult = DialogueLua.GetVariable(DAY_VARIABLE_NAME);
		bool day = true;
		// If the read-back value is Lua nil, day is kept as the default.
		if(isDayResult.luaValue != Language.Lua.LuaNil.Nil)
		day = isDayResult.AsBool;

		// A zero duration skips the animation loop, since 0 < 0 is false, and applies the end
		// state at once.
		if(day)
			SetDay(0f);
		else
			SetNight(0);
	}

	public void SetDay(float duration)
	{
		// Duration is measured in scaled game time, because the coroutine advances by
		// Time.deltaTime.
		StartCoroutine(SetDaySmoothCoroutine(duration));
	}

	public void SetNight(float duration)
	{
		StartCoroutine(SetNightSmoothCoroutine(duration));
	}

	public void RegisterDisablingObject(DisablingObjectsContainer obj)
	{
		disablingObjects.Add(obj);
		// Syncs a newly registered object to the current end state right away: 0 for day, 1 for
		// night.
		obj.SetDayTime(isDay ? 0f : 1f);
	}

	public void UnregisterDisablingObject(DisablingObjectsContainer obj)
	{
		disablingObjects.Remove(obj);
	}

	public void RegisterRuntimeMaterial(Material material)
	{
		runtimeMaterials.Add(material);
	}

	public void UnregisterRuntimeMaterial(Material material)
	{
		runtimeMaterials.Remove(material);
	}

	private void SetLight(float intensity, Color color)
	{
		if (lightSource == null)
			return;
		lightSource.intensity = intensity;
		lightSource.color = color;
	}

	/// <summary>
	/// Example: a progress of 0.25 sets light intensity a quarter of the way from lightDayIntensity
	/// to lightNightIntensity, and every other pair blends the same way.
	/// </summary>
	private void SetDayTime(float progress)
	{
		var tint = Color.Lerp(objectsDayTint, objectsNightTint, progress);

		for (var i = 0; i < materials.Length; i++)
		{
			if (materials[i].material == null)
				continue;
			materials[i].material.SetColor(materials[i].colorPropertyName,
				Color.Lerp(materials[i].dayColor, materials[i].nightColor, progress));
		}

		SetLight(Mathf.Lerp(lightDayIntensity, lightNightIntensity, progress),
			Color.Lerp(lightDayColor, lightNightColor, progress));

		RenderSettings.ambientLight = Color.Lerp(giAmbientLightDay, giAmbientLightNight, progress);

		foreach (var obj in disablingObjects)
		{
			// Unity's overloaded null check skips containers that were destroyed without being
			// unregistered.
			if (obj != null)
				obj.SetDayTime(progress);
		}

		foreach (var obj in runtimeMaterials)
		{
			if (obj != null)
				obj.color = tint;
		}

		// The map steps come last, so a missing map still leaves the light, materials and
		// containers updated.
		if (mapController == null)
			return;

		mapController.SetWater(tint, Mathf.Lerp(waterDayGloss, waterNightGloss, progress), Mathf.Lerp(waterDaySpec, waterNightSpec, progress));
		mapController.SetGround(tint, Mathf.Lerp(desatureDay, desatureNight, progress));
		mapController.SetSimpleGround(tint);
	}

	private IEnumerator SetNightSmoothCoroutine(float duration)
	{
		var currentTime = 0f;
		while (currentTime < duration)
		{
			// Example: with a duration of 2 s, progress is 0.25 after 0.5 s. Time is added after
			// the yield, so the first frame shows 0.
			SetDayTime(currentTime / duration);

			yield return null;

			currentTime += Time.deltaTime;
		}

		// The last loop frame stays below 1, so the exact end state is applied here.
		SetDayTime(1f);

		IsDay = false;

		// Outside a conversation, the Lua variable is not touched here.
		if (DialogueManager.Instance.IsConversationActive)
			IsoSaveManager.Instance.RequestLuaVariableChange (FXController.DAY_VARIABLE_NAME, false);

		if (NightStarted != null)
			NightStarted ();
	}

	private IEnumerator SetDaySmoothCoroutine(float duration)
	{
		var currentTime = 0f;
		while (currentTime < duration)
		{
			// This mirrors the night coroutine, with progress falling from 1 to 0.
			SetDayTime(1f - (currentTime / duration));

			yield return null;

			currentTime += Time.deltaTime;
		}

		SetDayTime(0f);

		IsDay = true;

		if (DialogueManager.Instance.IsConversationActive)
			IsoSaveManager.Instance.RequestLuaVariableChange (FXController.DAY_VARIABLE_NAME, true);

		if (DayStarted != null)
			DayStarted ();
	}

	void OnDestroy()
	{
		// Restores day values so the modified materials and ambient light do not keep night colors
		// after the controller is gone.
		SetDayTime(0f);
	}
}
