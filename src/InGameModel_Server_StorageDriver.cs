/*
 * Loads an in-game model from the server API for either a level or a level selector, and reports
 * the result through the loading event. Saving isn't supported.
 */
using System;
using System.Collections.Generic;
using GEM;
using ServerStorage;
using UnityEngine;

public class InGameModel_Server_StorageDriver : AbstractModelProviderStorageDriver
{
	public ServerStorageApi _serverApi;

	public override event EventHandler<ModelProviderStorageDriver_LoadingDataEventArgs> dataLoadingEventHandler;
	public override event EventHandler<ModelProviderStorageDriver_SavingDataEventArgs> dataSavingEventHandler;

	/// <summary>
	/// Expects a dictionary whose InGameModel entry is a sequence, and uses only the first item of
	/// that sequence. A LvlModel is requested by season, episode and level id. Anything else is
	/// taken as an InGameSelectorModel and requested through its linked level plus its own id.
	/// </summary>
	public override void beginLoadData(object arg)
	{
		var models = (Dictionary<Type, object>)arg;

		object model = null;
		foreach(var inGame in (IEnumerable<object>)models[typeof(Assets.scripts.inGame.InGameModel)])
		{
			model = inGame;
			break;
		}
		
		var level = model as LvlModel;
		var lvlSelector = model as InGameSelectorModel;

		if(level != null)
		{
			_serverApi.LoadLvl(level.Episode.SeasonId, level.EpisodeId, level.Id, (answer, error) =>
			{
				// On error, the error message is passed on for logging and no data is delivered.
				// Otherwise the answer is passed on with no log.
				onDataLoadingComplete(error != null ? error.Msg : null, error == null ? answer : null);
			});
		}else
		{
			level = lvlSelector.Level;   // THESE ARE NECESSARY TO LOAD INFO
			_serverApi.LoadLvl(level.Episode.SeasonId, level.EpisodeId, level.Id, lvlSelector.Id, (answer, error) =>
			{
				onDataLoadingComplete(error != null ? error.Msg : null, error == null ? answer : null);
			});		
		}
	}

	/// <summary>
	/// The game only reads its levels from the server; a save is answered as failed.
	/// </summary>
	public override void beginSaveData(object data)
	{
		if(dataSavingEventHandler != null)
		{
			dataSavingEventHandler(this, new ModelProviderStorageDriver_SavingDataEventArgs(ModelProviderStorageDriver_SavingDataEventArgs.SavingResult.fail));
		}
	}

	private void onDataLoadingComplete(string log, object data)
	{
		if(log != null)
		{
			Debug.LogWarning(log);
		}

		if(dataLoadingEventHandler != null)
		{
			dataLoadingEventHandler(this, new ModelProviderStorageDriver_LoadingDataEventArgs(data));
		}
	}
}
