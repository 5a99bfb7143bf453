using Assets.modules.utils.Json;
using Assets.Scripts.GEManagerImpl.geModelManager.modelProviderImpl.strategies;
using Assets.scripts.inGame;
using System;

/// <summary>
/// Reads and writes a level with its embedded in-game data and lobby data as JSON strings, as the
/// editor server sends it.
/// </summary>
public class Lvl_Server_ModelProviderStrategy : GEModelJsonModelProviderStrategy
{
	public AbstractModelProviderStrategy _inGameJsonStrategy;

	public Lvl_Server_ModelProviderStrategy()
	{
	}

	protected override bool ParseJson(JSONNode modelJson, Type modelType, object arg, out object model)
	{
		if(!base.ParseJson(modelJson, modelType, arg, out model))
		{
			return false;
		}

		var lvl = (LvlModel)model;

		if(!JSON.IsNull(modelJson, "ingame_data"))
		{
			var inGames = _inGameJsonStrategy.LoadModels(typeof(InGameModel), modelJson["ingame_data"], arg);
			if(inGames == null)
			{
				return false;
			}
			lvl.InGame = (InGameModel)inGames[0];
		}

		if(!JSON.IsNull(modelJson, "lobby_data") && !string.IsNullOrEmpty(modelJson["lobby_data"].Value))
		{
			if(!lvl.LobbyData.ParseJson(modelJson["lobby_data"].Value))
			{
				return false;
			}
		}

		return true;
	}

	protected override bool ConvertModelInJson(object model, Type modelType, out JSONClass jsonModel)
	{
		if(!base.ConvertModelInJson(model, modelType, out jsonModel))
		{
			return false;
		}

		var lvl = (LvlModel)model;

		// Unset links are left out of the JSON.
		if(lvl.EpisodeId < 0)
		{
			GEModel_Server_ModelProviderStrategyUtils.RemoveField(typeof(LvlModel), "EpisodeId", jsonModel);
		}
		if(lvl.PrevLvlId < 0)
		{
			GEModel_Server_ModelProviderStrategyUtils.RemoveField(typeof(LvlModel), "PrevLvlId", jsonModel);
		}

		if(lvl.InGame != null)
		{
			var inGameArray = new JSONArray();
			if(_inGameJsonStrategy.PrepareModels(typeof(InGameModel), new System.Collections.Generic.List<object>() { lvl.InGame }, inGameArray, false) == null)
			{
				return false;
			}
			jsonModel["ingame_data"] = (inGameArray[0]).ToString();

			// Updating lobby data may change the level status, so it is restored afterwards.
			var status = lvl.status;
			lvl.LobbyData.Update(lvl.InGame);
			lvl.status = status;
		}
		jsonModel["lobby_data"] = lvl.LobbyData.ToJson().ToString();

		return true;
	}
}
