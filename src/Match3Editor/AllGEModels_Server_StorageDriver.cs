/*
 * Loads the full model set from the editor server through BaseServerApi.LoadAllModels and passes
 * the raw answer to dataLoadingEventHandler. The arg parameter is ignored, and beginSaveData does
 * nothing.
 */
using System;
using Match3Editor.ServerApi;

namespace Match3Editor{
	public class AllGEModels_Server_StorageDriver : AbstractModelProviderStorageDriver {
	  public BaseServerApi _serverApi;

		#region implemented abstract members of AbstractModelProviderStorageDriver

	  public override event EventHandler<ModelProviderStorageDriver_LoadingDataEventArgs> dataLoadingEventHandler;
	  public override event EventHandler<ModelProviderStorageDriver_SavingDataEventArgs> dataSavingEventHandler;

	  public override void beginLoadData(object arg) {
			_serverApi.LoadAllModels ((answer, error) => {
        if (dataLoadingEventHandler != null) {
          // On error the event still fires, but with null data, so listeners must treat null as a
          // failed load.
          var args = new ModelProviderStorageDriver_LoadingDataEventArgs(error == null ? answer : null);
          dataLoadingEventHandler(this, args);
        }
      });
		}

		public override void beginSaveData (object data)
		{
		}

		#endregion		
	}
}
