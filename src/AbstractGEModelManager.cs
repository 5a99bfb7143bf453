using System;
using System.Collections.Generic;
using GEM;

/// <summary>
/// Base class for operations with game editor game entities.
/// </summary>
public abstract class AbstractGEModelManager : IGEModelManager {

	protected AbstractGEModelManager() {}

	/// <summary>
	/// Set by implementations once loading has finished.
	/// </summary>
	public bool IsLoaded { get; protected set; }

	/// <summary>
	/// BaseGEManager waits on this for a complete or failed state and ignores inProgress.
	/// </summary>
	public abstract event EventHandler<GEModelManagerLoadingEventArgs> loadingEventHandler;

	public abstract event Action<bool> OnModelsSavingComplete;

	public abstract void setModelProvider(AbstractModelProvider geModelProvider);

	/// <summary>
	/// Receives a map from state resource name to bonus resource names, such as the one built by
	/// BaseGEManager.CreateResourceNamesToBonusResourceNamesMap.
	/// </summary>
	public abstract void SetResourceNamesToBonusResourceNames(Dictionary<string, string[]> resourceNamesToBonusResourceNames);

	public abstract void init();

	/// <summary>
	/// Начало процесса загрузки игровых сущностей из источника данных. При необходимости, прогресс выполнения можно отслеживать 
	/// при помощи загрузчика ресурсов GameEditorLoader или просто дождаться вызова loadingEventHandler.
	/// </summary>
	public abstract void load();

	/// <summary>
	/// Получить экземпляр игровой сущности по типу и идентификатору.
	/// </summary>
	public abstract GEModel getModelById(Type modelType, int modelId);

	/// <summary>
	/// A lookup by name instead of Id; type still takes part, as identity is type plus key.
	/// </summary>
	public abstract GEModel getModelByName(Type modelType, string name);

	public abstract List<GEModel> getModels(Type modelType);

	///	<summary>
	///	Добавить модели или обновить значения существующих (сравнение по ID).
	///	</summary>
	public abstract void AddOrUpdateModels(Type modelType, List<object> models);

	/// <summary>
	/// Like AddOrUpdateModels, but existing models are matched by name instead of Id.
	/// </summary>
	public abstract void AddOrUpdateModelsByName(Type modelType, List<object> models);

	///	<summary>
	///	Очистить данные, загруженные из ресурсов приложения.
	///	</summary>
	public abstract void resetGEModels();

	public abstract void LinkModels();

	///	<summary>
	///	Сохранить все изменения в моделях на сервере.
	///	</summary>
	public abstract void SaveModels();

	/// <summary>
	/// Обновляет модели на сервере
	/// </summary>
	public abstract void SaveModels(Type t, List<object> models);

	/// <summary>
	/// Запрещает изменять модели
	/// </summary>
	public abstract void LockModels();

	/// <summary>
	/// Разрешает изменять модели
	/// </summary>
	public abstract void UnlockModels();

	public abstract ModelFactoryProvider ModelFactoryManager { get; }

	/// <summary>
	/// args are passed to the model constructor selected through ModelFactoryManager.
	/// </summary>
	public abstract GEModel CreateModel(Type t, params object[] args);
}
