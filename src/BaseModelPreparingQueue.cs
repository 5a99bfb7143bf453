/*
 * Prepares models for saving or deletion one type at a time, in the same way as the loading queue.
 * beginPrepareModels queues every key of models. Each type's strategy then returns a prepared
 * list, directly or through its async event, and the list is stored in preparedModels. Any missing
 * data pointer or strategy, or a null list, fails the whole run. Unlike loading, the completion
 * event also passes dataPointers, so the listener can combine the prepared parts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// производит поочередное сохранение моделей
/// </summary>
public class BaseModelPreparingQueue {
	
	public event Action<BaseModelPreparingQueue, Dictionary<Type, List<object>>, Dictionary<Type, object>> modelsPreparingCompleteEventHandler;

	private readonly Dictionary<Type, List<object>> models;
	private readonly Dictionary<Type, AbstractModelProviderStrategy> strategies;
	private readonly Dictionary<Type, object> dataPointers;
    /// <summary>
    /// This flag is passed unchanged to every strategy call. It is public so the completion
    /// listener can tell a deletion from a save.
    /// </summary>
    public readonly bool isDeletion;
	private Queue<Type> preparingModelTypeQueue;
	private Dictionary<Type, List<object>> preparedModels;
	public BaseModelPreparingQueue(Dictionary<Type, List<object>> models, 
		Dictionary<Type, AbstractModelProviderStrategy> strategies, Dictionary<Type, object> dataPointers, bool isDeletion) {
		this.models = models;
		this.strategies = strategies;
		this.dataPointers = dataPointers;
        this.isDeletion = isDeletion;
	}
	public void beginPrepareModels() {
		// Each instance runs once, and a repeated call reports null prepared models.
		if(preparingModelTypeQueue!=null) { //повторный вызов
			if(modelsPreparingCompleteEventHandler!=null)
				modelsPreparingCompleteEventHandler(this, null, dataPointers); //return null
			return;
		}
		preparingModelTypeQueue = new Queue<Type>();
		foreach(var modelType in models.Keys)
			preparingModelTypeQueue.Enqueue(modelType);

		this.preparedModels = new Dictionary<Type, List<object>>();
		prepareNextModels();
	}

	void prepareNextModels() {
		if(this.preparingModelTypeQueue.Count <= 0) { //prepared all models
			onAllModelsLoadingComplete();
			return;
		}
		// prepare models
		var type = preparingModelTypeQueue.Peek();
		object dataPointer = null;
		AbstractModelProviderStrategy strategy = null;
		// Unlike loading, a type without a data pointer or strategy makes the whole run fail
		// instead of being skipped.
		if(!dataPointers.TryGetValue(type, out dataPointer) || !strategies.TryGetValue(type, out strategy)) {
			DebugConsole.Log("No strategy, check GEM config", LogType.Error, false);
			onFailModelPreparing();
			return;
		}
		if(strategy is IAsyncAbstractModelProviderStrategy) {
			var asyncStrategy = (IAsyncAbstractModelProviderStrategy)strategy;
			// The handler is subscribed before starting so a synchronously raised completion is
			// not missed, and it removes itself when called.
			asyncStrategy.modelsPreparingCompleteEventHandler += onModelsPreparingCompleteEvent;
			asyncStrategy.beginPrepareModels(type, models[type], dataPointer, isDeletion);
		} else {
			var modelsOfType = strategy.PrepareModels(type, models[type], dataPointer, isDeletion);
			onModelsPreparingComplete(modelsOfType);
		}
	}
	void onModelsPreparingCompleteEvent(IAsyncAbstractModelProviderStrategy strategy, List<object> models) {
		strategy.modelsPreparingCompleteEventHandler -= onModelsPreparingCompleteEvent;
		onModelsPreparingComplete(models);
	}
	void onModelsPreparingComplete(List<object> models) {
		if(models==null) {
			onFailModelPreparing();
			return;
		}
		// Dequeuing only after a non-null result keeps each prepared list paired with the type
		// that produced it.
		var type = preparingModelTypeQueue.Dequeue();
		preparedModels.Add(type, models);

        prepareNextModels();
	}
	void onAllModelsLoadingComplete() {
		if(modelsPreparingCompleteEventHandler!=null) {
			// dataPointers is passed on both success and failure, so the listener always gets the
			// same pointers it supplied.
			modelsPreparingCompleteEventHandler(this, preparedModels, dataPointers);
		}
	}
	void onFailModelPreparing() {
		if(modelsPreparingCompleteEventHandler!=null) {
			modelsPreparingCompleteEventHandler(this, null, dataPointers);
		}
	}
}
