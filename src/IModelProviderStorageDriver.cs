using System;

/// <summary>
/// Источник сырых данных для моделей (файл, база SQLite, сервер): читает и пишет данные целиком,
/// результат приходит через события.
/// </summary>
public interface IModelProviderStorageDriver {

	void init(String fileName, int fileVersion, bool shouldUpdate);

	void clearStorage();

	void beginLoadData(object arg);

	void beginSaveData(object data);

	event EventHandler<ModelProviderStorageDriver_LoadingDataEventArgs> dataLoadingEventHandler;
	event EventHandler<ModelProviderStorageDriver_SavingDataEventArgs> dataSavingEventHandler;
	event EventHandler<ModelProviderStorageDriver_ClearEventArgs> clearStorageEventHandler;
}
