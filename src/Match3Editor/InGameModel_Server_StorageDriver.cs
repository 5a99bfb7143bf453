/*
 * Loads one level's in-game data from the editor server for the first model stored under the
 * InGameModel key of the argument dictionary. A LvlModel is loaded by its season, episode and
 * level ids, while an InGameSelectorModel is loaded through its Level plus its own id. Both
 * replies go through onDataLoadingComplete, which logs any error and always raises
 * dataLoadingEventHandler. Saving does nothing.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils.Json;
using Assets.scripts.inGame;
using Match3Editor.ServerApi;
using UnityEngine;

namespace Match3Editor{
	public class InGameModel_Server_StorageDriver : AbstractModelProviderStorageDriver {
	  public BaseServerApi _serverApi;

		#region implemented abstract members of AbstractModelProviderStorageDriver

	  public override event EventHandler<ModelProviderStorageDriver_LoadingDataEventArgs> dataLoadingEventHandler;
	  public override event EventHandler<ModelProviderStorageDriver_SavingDataEventArgs> dataSavingEventHandler;

	  public override void beginLoadData(object arg) {
			// The arg must be a Dictionary<Type, object> whose InGameModel entry is an
			// IEnumerable<object>; only its first element is used, and an empty sequence leaves
			// firstElement null.
			var args = (Dictionary<Type, object>) arg;
			var models = args[typeof (InGameModel)] as IEnumerable<object>;
			object firstElement = null;
			foreach (var model in models) {
				firstElement = model;
				break;
			}
			// Exactly one of these casts is expected to succeed: the first element must be a
			// LvlModel or an InGameSelectorModel.
			var stdModel = firstElement as LvlModel;
			var selectorModel = firstElement as InGameSelectorModel;

			if (stdModel != null) {
			  _serverApi.LoadLvl(stdModel.Episode.SeasonId, stdModel.EpisodeId, stdModel.Id,
			    (answer, error) => {
						// The error message goes out as the log with null data, and a success
						// sends a null log with the answer as data.
						onDataLoadingComplete(error == null ? null : error.Msg, error == null ? answer : null);
					});
			} else {
				stdModel = selectorModel.Level;
				_serverApi.LoadLvl(stdModel.Episode.SeasonId, stdModel.EpisodeId, stdModel.Id, selectorModel.Id, 
					(answer, error) => {
						onDataLoadingComplete(error == null ? null : error.Msg, error == null ? answer : null);
					});
			}
		}

		public override void beginSaveData (object data)
		{
		}

		#endregion		

		/// <summary>
		/// The event is raised on failure too, so a listener always gets exactly one completion per
		/// load, with null data meaning the load failed.
		/// </summary>
		private void onDataLoadingComplete(string log, object data) {
			if (log != null) {
				Debug.LogWarning(log);
			}
			if (dataLoadingEventHandler != null) {
				var eventArgs = new ModelProviderStorageDriver_LoadingDataEventArgs(data);
				dataLoadingEventHandler(this, eventArgs);
			}
		}
	}
}
