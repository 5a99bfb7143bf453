/*
 * Holds the result of one bot pass through a level: the level, win flag, score, progress,
 * resources used and the player. It can be read from JSON, written back to JSON, or written as a
 * short CSV line.
 */
using Assets.modules.utils.Json;
using System;
using UnityEngine;

namespace Assets.scripts.lobby.lvlSelector
{
	public class LevelPassInfo
	{
		public LevelPassInfo() { }

		/// <summary>
		/// Needs an EditorGEManager in the scene, because the level is looked up through its model
		/// manager by "level_id".
		/// </summary>
		public LevelPassInfo(JSONNode p)
		{
			var modelManager = UnityEngine.Object.FindObjectOfType<EditorGEManager>().getModelManager();
			Level = (LvlModel)modelManager.getModelById(typeof(LvlModel), p["level_id"].AsInt);
			IsWin = p["isWin"].AsBool;
			Scores = p["score"].AsInt;
			ErrorMsg = p["errorMsg"].ToString();
			Progress = p["progress"].AsFloat;
			ResourceSpent = p["usedResource"].AsFloat;
			ResourceTotal = p["resourceTotal"].AsInt;
			RandomChance = p["randomChance"].AsFloat;
			PlayerID = p["playerID"].AsInt;
		}

		public LvlModel Level { get; set; }
		public bool IsWin { get; set; }
		/// <summary>
		/// Stored as a float but written to JSON as an int, so 3.7 is saved as 3.
		/// </summary>
		public float Scores { get; set; }
		public string ErrorMsg { get; set; }

		public float Progress { get; set; }

		public float ResourceSpent { get; set; }

		public int ResourceTotal { get; set; }

		public float RandomChance { get; set; }

		public int PlayerID { get; set; }

		public JSONNode ToJson()
		{
			var result = new JSONClass();
			// Needs Level to be set. The name and title are written as well, but the JSON
			// constructor does not read them back.
			result["level_id"].AsInt = Level.Id;
			result["level_name"] = Level.Name;
			result["level_title"] = Level.Title;
			result["isWin"].AsBool = IsWin;
			result["score"].AsInt = (int)Scores;
			result["errorMsg"] = ErrorMsg;
			result["progress"].AsFloat = Progress;
			result["usedResource"].AsFloat = ResourceSpent;
			result["resourceTotal"].AsInt = ResourceTotal;
			result["randomChance"].AsFloat = RandomChance;
			result["playerID"].AsInt = PlayerID;
			return result;
		}

		public string ToCsv()
		{
			// Semicolon-separated with only four fields: level name, win flag, progress and
			// resources spent.
			return $"{Level.Name};{IsWin};{Progress};{ResourceSpent}";
		}
	}
}
