using System;
using System.Collections.Generic;

/// <summary>
/// Loads a set of model types one after another; the models arrive grouped by type, or null when
/// any type failed.
/// </summary>
public interface IModelLoadingQueue {

	event Action<IModelLoadingQueue, Dictionary<Type, List<object>>> modelsLoadingCompleteEventHandler;

	void beginLoadModels();
}
