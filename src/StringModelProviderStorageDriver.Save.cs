/// <summary>
/// Saving keeps the text in memory, where the next load reads it.
/// </summary>
public partial class StringModelProviderStorageDriver {
	public override void beginSaveData (object data) {
		this.data = (string)data;
		if (dataSavingEventHandler != null) {
			dataSavingEventHandler(this, new ModelProviderStorageDriver_SavingDataEventArgs(ModelProviderStorageDriver_SavingDataEventArgs.SavingResult.success));
		}
	}
}
