using Assets.modules.utils.Json;
using GameSettingsModule;
using UnityEngine;

/// <summary>
/// Player record of an iso object: one JSON text that the object writes on save. In the lobby its
/// scene data sits on the root; other scenes keep theirs under a node named after the scene.
/// Saves by index ("st", "stBought", "buildSt") are the legacy format, names are current.
/// </summary>
[GEUserData("modelId", "modelName")]
public class IsoModelUserData : GEUserData
{
	public const string dataFieldName = "data";

	private GEUDFieldString _data;

	public IsoModelUserData(IsoModel model) : base(model)
	{
		_data = new GEUDFieldString(dataFieldName, string.Empty);
		fields.Add(_data.Name, _data);
	}

	/// <summary>
	/// Parsed anew on every read, so changing the result changes nothing until it is saved through
	/// CreateModification. Null while nothing has been saved.
	/// </summary>
	public JSONNode Json
	{
		get
		{
			if (string.IsNullOrEmpty(_data.Value))
			{
				return null;
			}
			return JSON.Parse(_data.Value);
		}
	}

	public string StateName
	{
		get { return GetString(Json, "stName"); }
	}

	public int StateInd
	{
		get { return GetInt(Json, "st", 0); }
	}

	/// <summary>
	/// Null when the save has no bought names.
	/// </summary>
	public string[] BoughtStateNames
	{
		get
		{
			JSONNode json = Json;
			if (json == null || JSON.IsNull(json, "stNameBought"))
			{
				return null;
			}
			JSONArray array = json["stNameBought"].AsArray;
			string[] result = new string[array.Count];
			for (int i = 0; i < array.Count; i++)
			{
				result[i] = array[i].Value;
			}
			return result;
		}
	}

	/// <summary>
	/// Empty, never null, when the save has no bought indices.
	/// </summary>
	public int[] BoughtStateInds
	{
		get
		{
			JSONNode json = Json;
			if (json == null || JSON.IsNull(json, "stBought"))
			{
				return new int[0];
			}
			JSONArray array = json["stBought"].AsArray;
			int[] result = new int[array.Count];
			for (int i = 0; i < array.Count; i++)
			{
				result[i] = array[i].AsInt;
			}
			return result;
		}
	}

	/// <summary>
	/// Unix time the build started, -1 when no build is running.
	/// </summary>
	public int BuildStartedAt
	{
		get { return GetInt(Json, "buildStartedAt", -1); }
	}

	public string BuildStateName
	{
		get { return GetString(Json, "buildStName"); }
	}

	public int BuildStateInd
	{
		get { return GetInt(Json, "buildSt", -1); }
	}

	public string CurrentViewStateName
	{
		get { return GetString(Json, "vstate"); }
	}

	public Vector3? Coordinates
	{
		get
		{
			JSONNode sceneData = SceneData;
			if (sceneData == null || JSON.IsNull(sceneData, "pX") || JSON.IsNull(sceneData, "pY") || JSON.IsNull(sceneData, "pZ"))
			{
				return null;
			}
			return new Vector3(sceneData["pX"].AsInt, sceneData["pY"].AsInt, sceneData["pZ"].AsInt);
		}
	}

	public bool? IsCharacterActive
	{
		get
		{
			JSONNode sceneData = SceneData;
			if (sceneData == null || JSON.IsNull(sceneData, "active"))
			{
				return null;
			}
			return sceneData["active"].AsBool;
		}
	}

	public UDModification CreateModification(string data)
	{
		return UDModification.createStringUDModification(Model.GetType(), null, Model.Name, dataFieldName, data);
	}

	private JSONNode SceneData
	{
		get
		{
			JSONNode root = Json;
			if (root == null || SceneGameSettings.Instance.CurrentScene == GameScenes.Lobby)
			{
				return root;
			}
			string sceneName = SceneGameSettings.Instance.CurrentSceneName;
			return JSON.IsNull(root, sceneName) ? null : root[sceneName];
		}
	}

	private static string GetString(JSONNode json, string key)
	{
		if (json == null || JSON.IsNull(json, key))
		{
			return null;
		}
		return json[key].Value;
	}

	private static int GetInt(JSONNode json, string key, int defaultValue)
	{
		if (json == null || JSON.IsNull(json, key))
		{
			return defaultValue;
		}
		return json[key].AsInt;
	}
}
