/*
 * Keeps the progress of a bot run over a queue of levels and saves it to a single JSON file under
 * the persistent data path so the run can resume. BeginNextLevel moves the run forward according
 * to PassMode and the recorded pass results. IsFinished reports when the run is over. ToJson and
 * FromJson turn the state into JSON and back; FromJson, like LevelPassInfo, resolves levels
 * through the EditorGEManager in the scene.
 */
using Assets.modules.utils.Json;
using Assets.modules.utils;
using Assets.scripts.lobby.lvlSelector;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class BotRunningState
{
	public BotRunningState()
	{
	}

	public bool IsGamePlayAdaptivity { get; set; }

	public List<LvlModel> LevelPassQueue { get; set; }

	/// <summary>
	/// Целевое количество прохождений
	/// </summary>
	public int TargetLevelPass { get; set; }

	/// <summary>
	/// Список игроков, которыми мы будем проходить игру
	/// </summary>
	public List<BotPlayerInfo> Players { get; set; }

	public int CurrentPlayerIndex { get; set; }
	public BotPlayerInfo CurrentPlayer
	{
		get
		{
			// Returns null once the index has moved past the last player, which is how mode 1
			// marks the end of the run.
			if (CurrentPlayerIndex >= Players.Count)
				return null;
			return Players[CurrentPlayerIndex];
		}
	}

	public LvlModel CurrentLevel { get; set; }

	public int CurrentLevelPass { get; set; }

	/// <summary>
	/// 0 - для каждого уровня, каждый игрок проходит определенное кол-во проходов
	/// 1 - Выбирается игрок и проходим уровни пока он не проиграет, либо пока не будет достигнут кол-во проходов
	/// </summary>
	public int PassMode { get; set; }

	public List<LevelPassInfo> PassesInfo { get; set; }

	/// <summary>
	/// Максимальное кол-во проходов для одного игрока (актуально для PassMode == 1)
	/// </summary>
	public int MaxPlayerPasses { get; set; }

	/// <summary>
	/// Mode 0 counts levels times TargetLevelPass. Any other mode counts levels times players times
	/// 2, so 5 levels and 3 players give 30, whatever MaxPlayerPasses is.
	/// </summary>
	public int TotalPassesCount
	{
		get
		{
			if (PassMode == 0)
				return LevelPassQueue.Count * TargetLevelPass;
			return LevelPassQueue.Count * Players.Count * 2;
		}
	}

	/// <summary>
	/// Фокус группа, которой играем
	/// </summary>
	public int FocusGroupID { get; set; }

	public JSONNode ToJson()
	{
		JSONClass result = new JSONClass();
		// The first four values are saved as strings. FromJson reads them back with AsBool and
		// AsInt.
		result["adaptivity"] = IsGamePlayAdaptivity.ToString();
		result["num_passes"] = TargetLevelPass.ToString();
		// A finished mode 0 run has no current level and saves an empty name, read back as none.
		result["current_level"] = CurrentLevel != null ? CurrentLevel.Name : "";
		result["current_pass"] = CurrentLevelPass.ToString();

		var levelNames = new JSONArray();
		foreach (var lvl in LevelPassQueue)
		{
			levelNames.Add(new JSONData(lvl.Name));
		}
		result["levels"] = levelNames;
		result["passes"] = new JSONArray();
		if (PassesInfo != null)
		{
			foreach (var passInfo in PassesInfo)
			{
				result["passes"].Add(passInfo.ToJson());
			}
		}
		result["players"] = new JSONArray();
		foreach (var o in Players)
		{
			result["players"].Add(o.ToJson());
		}
		result["currentPlayer"].AsInt = CurrentPlayerIndex;
		result["passMode"].AsInt = PassMode;
		result["maxPlayerPasses"].AsInt = MaxPlayerPasses;
		result["focusGroup"].AsInt = FocusGroupID;
		return result;
	}

	public static BotRunningState FromJson(JSONNode n)
	{
		var modelManager = UnityEngine.Object.FindObjectOfType<EditorGEManager>().getModelManager();
		var root = n as JSONClass;
		BotRunningState result = new BotRunningState();
		result.IsGamePlayAdaptivity = root["adaptivity"].AsBool;
		result.TargetLevelPass = root["num_passes"].AsInt;
		result.CurrentLevelPass = root["current_pass"].AsInt;
		// The current level is looked up by name, while the pass records inside PassesInfo are
		// looked up by level id.
		result.CurrentLevel = (LvlModel)modelManager.getModelByName(typeof(LvlModel), root["current_level"].ToString());
		result.LevelPassQueue = new List<LvlModel>();
		foreach (var lvlNode in root["levels"].Childs)
		{
			result.LevelPassQueue.Add((LvlModel)modelManager.getModelByName(typeof(LvlModel), lvlNode.ToString()));
		}
		result.PassesInfo = new List<LevelPassInfo>();
		foreach (var passNode in root["passes"].Childs)
		{
			result.PassesInfo.Add(new LevelPassInfo(passNode));
		}
		result.Players = new List<BotPlayerInfo>();
		foreach (var playerNode in root["players"].Childs)
		{
			result.Players.Add(new BotPlayerInfo(playerNode));
		}
		result.CurrentPlayerIndex = root["currentPlayer"].AsInt;
		result.PassMode = root["passMode"].AsInt;
		result.MaxPlayerPasses = root["maxPlayerPasses"].AsInt;
		result.FocusGroupID = root["focusGroup"].AsInt;
		return result;
	}

	/// <summary>
	/// There is one fixed file, so each Save replaces the previous state.
	/// </summary>
	static string FileName => $"{PersistentDataPathProvider.persistentDataPath}/bot_state.json";

	/// <summary>
	/// Counts the recorded passes whose PlayerID matches the current player's ID. It needs a
	/// current player, so it is valid only while CurrentPlayerIndex is inside Players.
	/// </summary>
	public int CurrentPlayerPasses
	{
		get
		{
			var res = 0;
			foreach (var pass in PassesInfo)
			{
				if (pass.PlayerID == CurrentPlayer.ID)
					res++;
			}
			return res;
		}
	}

	public bool IsFinished
	{
		get
		{
			// Mode 0 ends when BeginNextLevel has cleared CurrentLevel. The other mode ends when
			// the player index runs past the list.
			if (PassMode == 0)
				return CurrentLevel == null;
			else
				return CurrentPlayerIndex >= Players.Count;
		}
	}

	public void Save()
	{
		File.WriteAllText(FileName, ToJson().ToString());
	}

	public static bool Exists()
	{
		return File.Exists(FileName);
	}

	public static BotRunningState Load()
	{
		var str = File.ReadAllText(FileName);
		return FromJson(JSON.Parse(str));
	}

	/// <summary>
	/// Mode 0 plays each level TargetLevelPass times. With a target of 3, calls give A pass 1, A
	/// pass 2, A pass 3, then B pass 1, and after the last level CurrentLevel is cleared and null
	/// is returned. forcedNext skips the passes still left on the current level. In the other mode
	/// a player stays on a level after a loss, moves on after a win, and is replaced by the next
	/// player after the last level or after MaxPlayerPasses passes. The result of the pass just
	/// played must already be in PassesInfo before this is called.
	/// </summary>
	public LvlModel BeginNextLevel(bool forcedNext = false)
	{
		if (PassMode == 0)
		{
			if (CurrentLevel == null)
			{
				// LevelPassQueue must contain at least one level here.
				CurrentLevel = LevelPassQueue[0];
				CurrentLevelPass = 1;
			}
			else
			{
				if (!forcedNext && TargetLevelPass > CurrentLevelPass)
				{
					CurrentLevelPass++;
				}
				else
				{
					var nextIndex = LevelPassQueue.IndexOf(CurrentLevel) + 1;
					if (nextIndex < LevelPassQueue.Count)
					{
						CurrentLevel = LevelPassQueue[nextIndex];
						CurrentLevelPass = 1;
					}
					else
					{
						CurrentLevel = null;
						return null;
					}
				}
			}
		}
		else
		{
			if (CurrentLevel == null)
			{
				// Starting in this mode resets the player index but leaves CurrentLevelPass as it
				// is.
				CurrentPlayerIndex = 0;
				CurrentLevel = LevelPassQueue[0];
			}
			else
			{
				if (CurrentPlayerPasses >= MaxPlayerPasses)
				{
					return SelectNextPlayer();
				}
				else
				{
					// Reads the newest record on the assumption that it belongs to the pass just
					// finished. After a loss nothing changes, so the same level is returned again.
					var passInfo = PassesInfo[PassesInfo.Count - 1];
					if (passInfo.IsWin)
					{
						var nextIndex = LevelPassQueue.IndexOf(CurrentLevel) + 1;
						if (nextIndex < LevelPassQueue.Count)
						{
							CurrentLevel = LevelPassQueue[nextIndex];
							CurrentLevelPass = 1;
						}
						else
						{
							return SelectNextPlayer();
						}
					}
				}
			}
		}


		return CurrentLevel;
	}

	/// <summary>
	/// Moves to the next player and restarts at the first level. Past the last player it returns
	/// null without clearing CurrentLevel, and IsFinished then relies on the index.
	/// </summary>
	private LvlModel SelectNextPlayer()
	{
		CurrentPlayerIndex++;
		if (CurrentPlayerIndex >= Players.Count)
			return null;

		CurrentLevel = LevelPassQueue[0];
		CurrentLevelPass = 1;
		return CurrentLevel;
	}
}
