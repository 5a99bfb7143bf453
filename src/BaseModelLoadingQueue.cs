/*
 * Loads models one type at a time. beginLoadModels queues every key of modelFilters, and
 * loadNextModels then works on the head type: it looks up that type's data pointer and strategy
 * and loads either directly or through the async strategy's completion event. Each completion
 * dequeues the type, stores its list in loadedModels and moves on. When the queue is empty, the
 * completion event carries every result. A null list from any strategy ends the run and reports
 * null instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Производит последовательное зыгружание моделей заданных в modelFilters
/// </summary>
public class BaseModelLoadingQueue : IModelLoadingQueue {

	public event Action<IModelLoadingQueue, Dictionary<Type, List<object>>> modelsLoadingCompleteEventHandler;

	private readonly Dictionary<Type, object> modelFilters;
	private readonly Dictionary<Type, AbstractModelProviderStrategy> strategies;
	private readonly Dictionary<Type, object> dataPointers;
	private Queue<Type> loadingModelTypeQueue;
	private Dictionary<Type, List<object>> loadedModels;
	public BaseModelLoadingQueue(Dictionary<Type, object> modelFilters, 
		Dictionary<Type, AbstractModelProviderStrategy> strategies, Dictionary<Type, object> dataPointers) {
		this.modelFilters = modelFilters;
		this.strategies = strategies;
		this.dataPointers = dataPointers;
	}
	public void beginLoadModels() {
		// The queue is null only before the first call, so each instance runs once; any later call
		// reports null without loading.
		if(loadingModelTypeQueue!=null) { //repeat call
			if(modelsLoadingCompleteEventHandler!=null)
				modelsLoadingCompleteEventHandler(this, null); //return null
			return;
		}
		loadingModelTypeQueue = new Queue<Type>();
		foreach(var modelType in modelFilters.Keys)
			loadingModelTypeQueue.Enqueue(modelType);

		this.loadedModels = new Dictionary<Type, List<object>>();
		loadNextModels();
	}
	void loadNextModels() {
		if(this.loadingModelTypeQueue.Count <= 0) { //loaded all models
			onAllModelsLoadingComplete();
			return;
		}
		// load models
		var type = loadingModelTypeQueue.Peek();
		object dataPointer = null;
		AbstractModelProviderStrategy strategy = null;
		// A missing data pointer or strategy does not fail the run. The type gets an empty list,
		// so types [A, B] with no strategy for A give A → [] while B still loads.
		if(!dataPointers.TryGetValue(type, out dataPointer) || !strategies.TryGetValue(type, out strategy)) {
			DebugConsole.Log("Unable to find dataPointer / strategy for type " + type);
			onModelsLoadingComplete(new List<object>());
			return;
		}
		if(strategy is IAsyncAbstractModelProviderStrategy) {
			var asyncStrategy = (IAsyncAbstractModelProviderStrategy)strategy;
			// The handler is subscribed before the load starts, so a completion raised during
			// beginLoadModels is still caught.
			asyncStrategy.modelsLoadingCompleteEventHandler += onModelsLoadingCompleteEvent;
			asyncStrategy.beginLoadModels(type, dataPointer, modelFilters[type]);
		} else {
			var modelsOfType = strategy.LoadModels(type, dataPointer, modelFilters[type]);
			onModelsLoadingComplete(modelsOfType);
		}
	}
	void onModelsLoadingCompleteEvent(IAsyncAbstractModelProviderStrategy strategy, List<object> models) {
		// Unsubscribing matters when one strategy serves several types, so a later completion is
		// not handled twice.
		strategy.modelsLoadingCompleteEventHandler -= onModelsLoadingCompleteEvent;
		onModelsLoadingComplete(models);
	}
	void onModelsLoadingComplete(List<object> models) {
		if(models==null) {
			onFailModelLoading();
			return;
		}
		// The type was only peeked, so it is removed here once its list is known. After a null
		// result it stays queued.
		var type = loadingModelTypeQueue.Dequeue();
		loadedModels.Add(type, models);

		// With synchronous strategies this recursion adds one call level per queued type.
		loadNextModels();
	}
	void onAllModelsLoadingComplete() {
		if(modelsLoadingCompleteEventHandler!=null) {
			modelsLoadingCompleteEventHandler(this, loadedModels);
		}
	}
	void onFailModelLoading() {
		if(modelsLoadingCompleteEventHandler!=null) {
			modelsLoadingCompleteEventHandler(this, null);
		}
	}

}
