/*
 * Load requests are answered synchronously by raising dataLoadingEventHandler with the current
 * value of the protected data property. The argument is ignored, and with no subscriber nothing
 * happens.
 */
using System;

public partial class StringModelProviderStorageDriver : AbstractModelProviderStorageDriver {
	public StringModelProviderStorageDriver() {
	}
	
	protected string data { get; set;}
	public override event EventHandler<ModelProviderStorageDriver_LoadingDataEventArgs> dataLoadingEventHandler;
	public override event EventHandler<ModelProviderStorageDriver_SavingDataEventArgs>  dataSavingEventHandler;
	
	
	public override void beginLoadData (object arg) {
		if (dataLoadingEventHandler != null) {
			dataLoadingEventHandler(this, new ModelProviderStorageDriver_LoadingDataEventArgs(data));
		}
	}
}
