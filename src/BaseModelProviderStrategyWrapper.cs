using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// хранит методы ассинхронного чтения/записи данных набора типов моделей
/// </summary>
public abstract class BaseModelProviderStrategyWrapper : AbstractModelProviderStrategyWrapper {
    public string[] startModelTypeNames;
    public AbstractModelProviderStrategy[] startProviderStrategies;
    Dictionary<Type, AbstractModelProviderStrategy> _providerStrategiesMap;

    /// <summary>
    /// Built lazily on first use, because startModelTypeNames and startProviderStrategies are
    /// assigned after construction.
    /// </summary>
    protected Dictionary<Type, AbstractModelProviderStrategy> providerStrategiesMap
    {
        get
        {
            if(_providerStrategiesMap == null)
            {
                //нужно создать тут после установки startModelTypeNames и startProviderStrategies
                _providerStrategiesMap = createProviderStrategiesMap(startModelTypeNames, startProviderStrategies);
            }

            return _providerStrategiesMap;
        }
    }
    protected BaseModelProviderStrategyWrapper() { }

	public override string[] ModelTypeNames { get { return startModelTypeNames; } }
	public override event EventHandler<ModelProviderStrategyWrapper_ModelsLoadingEventArgs> modelLoadingEventHandler;
	public override event EventHandler<ModelProviderStrategyWrapper_ModelsSavingingEventArgs> modelPreparingEventHandler;
	public override event Action<ModelsDeletion> OnModelsDeletionPrepared;


    public sealed override void beginLoadModels(Dictionary<Type, object> modelFilters, object inputData) {
		// Pre-processing runs as a hard task; a null pre-processed result or null data pointers
		// both end with a null models event.
		HardTaskManager.runHardTask(beginPreProcessData, (data) => {
			if(data!=null) {
				var dataPointers = getDataPointers(data, new List<Type>(modelFilters.Keys));
				if(dataPointers!=null) { //успешно полетело
					loadModels(modelFilters, dataPointers);
					return;
				}
			}
			//ошибка - возвращаем null
			if(modelLoadingEventHandler!=null)
				modelLoadingEventHandler(this, new ModelProviderStrategyWrapper_ModelsLoadingEventArgs(null));
		}, inputData);
	}


	/// <summary>
	/// Запрашивает сохранение данных
	/// </summary>
	/// <param name="models">Dictionary<Type, List<object>> пары Type-модель </param>
	public sealed override void beginPrepareModels(Dictionary<Type, List<object>> models) {
		// Saving starts from empty pointers for every requested type; null pointers report a null
		// prepared result at once.
		var dataPointers = getEmptyDataPointers(new List<Type>(models.Keys));
		if(dataPointers!=null) { //успешно полетело
			prepareModels(models, dataPointers, false);
		} else if(modelPreparingEventHandler!=null) {
			modelPreparingEventHandler(this, new ModelProviderStrategyWrapper_ModelsSavingingEventArgs(null));
		}
	}

	private Dictionary<Type, AbstractModelProviderStrategy> createProviderStrategiesMap(string[] modelTypeNames, AbstractModelProviderStrategy[] strategies) {
		var types = new List<Type>();
		var values = new List<AbstractModelProviderStrategy>();
		for(int i=0; i<modelTypeNames.Length; i++) {
			var name = modelTypeNames[i];
			// Names that fail to resolve are skipped together with their strategy, so the following
			// names keep their pairing. Example: names [A, bad, C] with strategies [s0, s1, s2] map A to
			// s0 and C to s2.
			var type = System.Type.GetType(name);
			if(type==null) Debug.LogError(string.Format("Type.GetType({0}) return null!", name));
			else {
				types.Add(type);
				if(i < strategies.Length) values.Add(strategies[i]);
			}
		}
		return CreateDictionary(types, values);
	}

	Dictionary<Type, AbstractModelProviderStrategy> CreateDictionary(List<Type> keys, List<AbstractModelProviderStrategy> values) {
		var map = new Dictionary<Type, AbstractModelProviderStrategy>();
		// Pairs only up to the shorter list; for duplicate types the first strategy wins.
		var length = Mathf.Min(keys.Count, values.Count);
		for(int i=0; i<length; i++) {
			if(map.ContainsKey(keys[i])) continue;
			map.Add(keys[i], values[i]);
        }
		return map;
	}

	/// <summary>
	/// Метод возвращает предварительно обработанную строку последовательности байт данных, полученную от IModelProviderStorageDriver
	/// </summary>
	/// <returns>The process data queue.</returns>
	/// <param name="data">предварительно обработанная строка последовательности байт данных, полученную от IModelProviderStorageDriver</param>
	protected abstract object beginPreProcessData(object data);

    /// <summary>
    /// метод обрабатывает данные для модели
    /// </summary>
    /// <returns>Dictionary<Type, object> пары Type-data</returns>
    /// <param name="data">источник данных</param>
    /// <param name="modelTypes">Типы моделей для котрых формируем data. Используется если данные расчитываются на всем списке типов.</param>
    protected abstract Dictionary<Type, object> getDataPointers(object data, List<Type> modelTypes);

    /// <summary>
    ///  метод создает пустые указатели на данные для сохранения (функциональная пара getDataPointers)
    /// </summary>
    /// <returns>Dictionary<Type, object> пары Type-dataPointer</returns>
    /// <param name="modelTypes">Типы моделей для котрых формируем data. Используется если данные расчитываются на всем списке типов.</param>
    protected abstract Dictionary<Type, object> getEmptyDataPointers(List<Type> modelTypes);

	/// <summary>
	/// Через это место можно дополнительно производить обработку всех данных, именно здесь источник данных будет готов к записи.
	/// </summary>
	/// <returns>проверенный источник данных</returns>
	/// <param name="preparedModels">подготовленные данные</param>
	/// <param name="dataPointers">источник данных</param>
	protected abstract object postProcessData(Dictionary<Type, List<object>> preparedModels, Dictionary<Type, object> dataPointers);


    /// <summary>
    /// загружает модели
    /// </summary>
    /// <param name="modelTypesAndFilters">Набор типов моделей Dictionary<Type, object> пары Type-filter.
	/// Объект object filter - это указатель на данные фильтра для подготовки конкретных данных: где найти данные, (reader).
	/// договоричваем верно свести тип filter с типом в AbstractModelProviderStrategy</param>
    /// <param name="dataPointers">Источник данных от которого разделились указатели на данные моделей</param>
    void loadModels(Dictionary<Type, object> modelTypesAndFilters, Dictionary<Type, object> dataPointers) {
		var modelLoadingQueue = new BaseModelLoadingQueue(modelTypesAndFilters, providerStrategiesMap, dataPointers);
		modelLoadingQueue.modelsLoadingCompleteEventHandler += onModelsLoadingCompleteEvent;
		modelLoadingQueue.beginLoadModels();
	}

    /// <summary>
    /// Сохранеяет модели
    /// </summary>
    /// <param name="models">Набор типов моделей и самих моделей Dictionary<Type, List<object>> пары Type-List<model>.</param>
    /// <param name="dataPointers">Источник данных от которого разделились указатели на данные моделей</param>
    void prepareModels(Dictionary<Type, List<object>> models, Dictionary<Type, object> dataPointers, bool isDeletion) {
		var modelPreparingQueue = new BaseModelPreparingQueue(models, providerStrategiesMap, dataPointers, isDeletion);
		modelPreparingQueue.modelsPreparingCompleteEventHandler += onModelsPreparingCompleteEvent;
		modelPreparingQueue.beginPrepareModels();
	}

	void onModelsLoadingCompleteEvent(IModelLoadingQueue loadingQueue, Dictionary<Type, List<object>> models) {
		loadingQueue.modelsLoadingCompleteEventHandler -= onModelsLoadingCompleteEvent;
		if(modelLoadingEventHandler!=null)
			modelLoadingEventHandler(this, new ModelProviderStrategyWrapper_ModelsLoadingEventArgs(models));
	}
	void onModelsPreparingCompleteEvent(BaseModelPreparingQueue preparingQueue, Dictionary<Type, List<object>> preparedModels, 
		Dictionary<Type, object> dataPointers) {
        preparingQueue.modelsPreparingCompleteEventHandler -= onModelsPreparingCompleteEvent;
		// If postProcessData returns null, or preparation failed, the raw preparedModels are sent
		// instead, and these may be null.
		if (preparingQueue.isDeletion)
		{
			if (preparedModels != null)
			{
				object preparedDeletion = postProcessData(preparedModels, dataPointers);
				if (preparedDeletion != null)
				{
					if (OnModelsDeletionPrepared != null)
						OnModelsDeletionPrepared(new ModelsDeletion(preparedDeletion));
					return;
				}

			}
			if (OnModelsDeletionPrepared != null)
				OnModelsDeletionPrepared(new ModelsDeletion(preparedModels));
        }
		else
		{
			// Same fallback as for deletion: on null post-processing the unprocessed models are
			// sent, or null after a failure.
			if (preparedModels != null)
			{
				object preparedData = postProcessData(preparedModels, dataPointers);
				if (preparedData != null)
				{
					if (modelPreparingEventHandler != null)
						modelPreparingEventHandler(this, new ModelProviderStrategyWrapper_ModelsSavingingEventArgs(preparedData));
					return;
				}
			}

			if (modelPreparingEventHandler != null)
				modelPreparingEventHandler(this, new ModelProviderStrategyWrapper_ModelsSavingingEventArgs(preparedModels));
		}
	}

	public sealed override void beginPrepareDeletion(Dictionary<Type, List<object>> models)
	{
		var dataPointers = getEmptyDataPointers(new List<Type>(models.Keys));
		if (dataPointers != null)
		{
			prepareModels(models, dataPointers, true);
		}
        else if (OnModelsDeletionPrepared != null)
            OnModelsDeletionPrepared(new ModelsDeletion(null));
    }


    #region helpers
    /// <summary>
    /// Возвращает стратегию заданного типа.
    /// </summary>
    /// <param name="type">Тип</param>
    /// <returns></returns>
	public override AbstractModelProviderStrategy GetStrategyForType(string type) {
		// Looks the strategy up by the raw name, index for index, the same pairing as
		// providerStrategiesMap. Returns null once the names run out.
		for (int i = 0; i < startProviderStrategies.Length; i++)
		{
			if (i >= startModelTypeNames.Length)
				return null;
			if (startModelTypeNames[i] == type)
				return startProviderStrategies[i];
		}

		return null;
	}

    #endregion
}
