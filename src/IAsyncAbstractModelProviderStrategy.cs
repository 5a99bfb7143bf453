using System;
using System.Collections.Generic;

/// <summary>
/// Strategy that loads and prepares models off the calling thread; each begin call is answered
/// once through its completion event, with null on failure.
/// </summary>
public interface IAsyncAbstractModelProviderStrategy {

	event Action<IAsyncAbstractModelProviderStrategy, List<object>> modelsLoadingCompleteEventHandler;
	event Action<IAsyncAbstractModelProviderStrategy, List<object>> modelsPreparingCompleteEventHandler;

	void beginLoadModels(Type modelType, object inputData, object filter = null);

	void beginPrepareModels(Type modelType, List<object> models, object dataPointer, bool isDeleting);
}
