using System;
using System.Collections.Generic;

/// <summary>
/// BaseModelProvider that loads every type but leaves the listed types out of saves, so their
/// models are never written back; a save with nothing left writes nothing.
/// </summary>
public class SaveFiltratingModelProvider : BaseModelProvider
{
    private readonly List<Type> notSavingTypes;

    public SaveFiltratingModelProvider(AbstractModelProviderStorageDriver storageDriver, AbstractModelProviderStrategyWrapper strategyWrapper, List<Type> notSavingTypes)
        : base(storageDriver, strategyWrapper)
    {
        this.notSavingTypes = notSavingTypes;
    }

    /// <summary>
    /// The request's own dictionary is filtered, so the completion event reports only what was
    /// written.
    /// </summary>
    protected override void ProcessSaveRequest(ModelProviderSavingRequest request)
    {
        foreach (Type type in notSavingTypes)
        {
            request.models.Remove(type);
        }
        // Nothing left to write: the stored data stays as it is.
        if (request.models.Count == 0)
        {
            FinishSaveRequest(new ModelProvider_ModelsSavingEventArgs(request.models, request.requestId, ModelProvider_ModelsSavingEventArgs.SavingResult.success));
            return;
        }
        base.ProcessSaveRequest(request);
    }
}
