using System;

/// <summary>
/// Абстрактная реализация IModelProviderStorageDriver
/// </summary>
public abstract class AbstractModelProviderStorageDriver : IModelProviderStorageDriver {

	protected AbstractModelProviderStorageDriver() { }


    /// <summary>
    /// Инициализирует данные для сохрание.
    /// </summary>
    /// <param name="fileName">имя файл относительно корневой папки игры</param>
    /// <param name="fileVersion">версия файла</param>
    /// <param name="shouldUpdate">если true и версия файла устарела</param>
    public virtual void init(String fileName, int fileVersion, bool shouldUpdate) {
		throw new NotSupportedException();
    }
    /// <summary>
    /// Удаленяет файл с данными.
    /// </summary>
    public virtual void clearStorage() {
		throw new NotSupportedException();
    }

	public abstract void beginLoadData(object arg);

	public abstract void beginSaveData(object data);

	public abstract event EventHandler<ModelProviderStorageDriver_LoadingDataEventArgs> dataLoadingEventHandler;
	public abstract event EventHandler<ModelProviderStorageDriver_SavingDataEventArgs> dataSavingEventHandler;

    /// <summary>
    /// Virtual with no raise here, so subscribers get nothing unless a subclass fires it.
    /// </summary>
    public virtual event EventHandler<ModelProviderStorageDriver_ClearEventArgs> clearStorageEventHandler;
}

public class ModelProviderStorageDriver_LoadingDataEventArgs : EventArgs {
	public ModelProviderStorageDriver_LoadingDataEventArgs(object data) {
		this.data = data;
	}
	public object data { get; set; }
}
public class ModelProviderStorageDriver_SavingDataEventArgs : EventArgs {
	public ModelProviderStorageDriver_SavingDataEventArgs(SavingResult result) {
		this.result = result;
	}
	public SavingResult result;
	/// <summary>
	/// fail is 0, so a default-initialized SavingResult reads as fail.
	/// </summary>
	public enum SavingResult { fail=0, success}
}
