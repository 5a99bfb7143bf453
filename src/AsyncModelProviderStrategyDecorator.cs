/*
 * Runs another strategy's LoadModels or PrepareModels through HardTaskManager.runHardTask and
 * reports the returned list through an event, so a caller starts the work and gets the result
 * later. decoratedStrategy must be set before either begin method is called. The synchronous
 * overrides throw NotImplementedException, so this class only works through its begin methods.
 */
using System;
using System.Collections.Generic;

public class AsyncModelProviderStrategyDecorator : AbstractModelProviderStrategy, IAsyncAbstractModelProviderStrategy {
    public AbstractModelProviderStrategy decoratedStrategy;

    public event Action<IAsyncAbstractModelProviderStrategy, List<object>> modelsLoadingCompleteEventHandler;
    public event Action<IAsyncAbstractModelProviderStrategy, List<object>> modelsPreparingCompleteEventHandler;

    public void beginLoadModels(Type modelType, object inputData, object filter = null) {
        HardTaskManager.runHardTask(
            _args => decoratedStrategy.LoadModels(modelType, inputData, filter),
            result => {
                if (modelsLoadingCompleteEventHandler != null) {
                    // A null result is passed on as null, and any other result is cast to
                    // List<object>. With no subscriber, the result is dropped.
                    modelsLoadingCompleteEventHandler(this, result != null ? (List<object>)result : null);
                }
            }
        );
    }

    public void beginPrepareModels(Type modelType, List<object> models, object dataPointer, bool isDeleting) {
        HardTaskManager.runHardTask(
            _args => decoratedStrategy.PrepareModels(modelType, models, dataPointer, isDeleting),
            result => {
                if (modelsPreparingCompleteEventHandler != null) {
                    // Handles the result the same way as beginLoadModels, but raises the preparing
                    // event instead.
                    modelsPreparingCompleteEventHandler(this, result != null ? (List<object>)result : null);
                }
            }
        );
    }

    public override List<object> LoadModels(Type modelType, object inputData, object filter = null) {
        throw new NotImplementedException();
    }

    public override List<object> PrepareModels(Type modelType, List<object> models, object dataPointer, bool isDeleting) {
        throw new NotImplementedException();
    }
}
