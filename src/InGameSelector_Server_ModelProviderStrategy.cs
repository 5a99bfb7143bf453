/*
 * Reads and writes level selector models as JSON, and hands the embedded in-game model to a
 * separate strategy. Parsing fills the selector's InGame from ingame_data and its lobby data from
 * lobby_data, and fails on an error in either. Conversion writes both back as stringified JSON.
 */
using Assets.modules.utils.Json;
using Assets.Scripts.GEManagerImpl.geModelManager.modelProviderImpl.strategies;
using Assets.scripts.inGame;
using System;
using UnityEngine;
using GEM;

public class InGameSelector_Server_ModelProviderStrategy : GEModelJsonModelProviderStrategy
{
	public AbstractModelProviderStrategy _inGameJsonStrategy;

	public InGameSelector_Server_ModelProviderStrategy()
	{
	}

	protected override bool ParseJson(JSONNode modelJson, Type modelType, object arg, out object model)
	{
		if(!base.ParseJson(modelJson, modelType, arg, out model))
		{
			return false;
		}

		var selector = (InGameSelectorModel)model;

		if(!JSON.IsNull(modelJson, "ingame_data"))
		{
			// Only the first loaded model is used, and a null result fails the whole parse.
			var inGames = _inGameJsonStrategy.LoadModels(typeof(InGameModel), modelJson["ingame_data"], arg);
			if(inGames != null)
			{
				selector.InGame = (InGameModel)inGames[0];
			}else
			{
				return false;
			}
		}

		if(!JSON.IsNull(modelJson, "lobby_data") && !string.IsNullOrEmpty(modelJson["lobby_data"].Value))
		{
			if(!selector.LobbyData.ParseJson(modelJson["lobby_data"].Value))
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

		var selector = (InGameSelectorModel)model;

		if(selector.LevelId < 0)
		{
			GEModel_Server_ModelProviderStrategyUtils.RemoveField(typeof(InGameSelectorModel), "LevelId", jsonModel);    // Do not send level id. The level is already linked.
		}

		if(selector.InGame != null)
		{
			var inGameArray = new JSONArray();
			if(_inGameJsonStrategy.PrepareModels(typeof(InGameModel), new System.Collections.Generic.List<object>()
			{
				selector.InGame
			}, inGameArray, false) != null)
			{
				// The in-game model is stored as a JSON string, not as a nested object.
				jsonModel["ingame_data"] = (inGameArray[0]).ToString();
			}else
			{
				return false;
			}
		}

		if(selector.InGame != null)
		{
			// Lobby data is recomputed from the in-game model before it is written. The selector's
			// status is restored afterwards so that this refresh doesn't change it.
			var savedStatus = selector.status;
			selector.LobbyData.Update(selector.InGame);
			selector.status = savedStatus;
			jsonModel["lobby_data"] = selector.LobbyData.ToJson().ToString();
		}

		return true;
	}
}
