using System;
using System.Collections.Generic;

/// <summary>
/// BaseModelProvider that loads every type but leaves the listed types out of saves, so their
/// models are never written back.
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
        base.ProcessSaveRequest(request);
    }
}
