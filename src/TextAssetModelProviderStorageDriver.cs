/*
 * Storage driver backed by a TextAsset. Loading raises dataLoadingEventHandler synchronously with
 * the asset's full text. Saving always logs an error and reports a fail result, because TextAsset
 * text is read-only.
 */
using System;
using UnityEngine;

public class TextAssetModelProviderStorageDriver : AbstractModelProviderStorageDriver {
	/// <summary>
	/// Assigned in the inspector; it must be set before loading, because its text is read directly.
	/// </summary>
	public TextAsset geModelFile;
	public TextAssetModelProviderStorageDriver() {
	}
	
	public override event EventHandler<ModelProviderStorageDriver_LoadingDataEventArgs> dataLoadingEventHandler;
	public override event EventHandler<ModelProviderStorageDriver_SavingDataEventArgs>  dataSavingEventHandler;
	
	
	public override void beginLoadData (object arg) {
		if (dataLoadingEventHandler != null) {
			dataLoadingEventHandler(this, new ModelProviderStorageDriver_LoadingDataEventArgs(geModelFile.text));
		}
	}
	
	public override void beginSaveData (object data) {
		Debug.LogError("impossible write in TextAsset!");
		// The error is logged in every case, but the fail result reaches only subscribed handlers.
		if (dataSavingEventHandler != null) {
			dataSavingEventHandler(this, new ModelProviderStorageDriver_SavingDataEventArgs(ModelProviderStorageDriver_SavingDataEventArgs.SavingResult.fail));
		}
	}
}
