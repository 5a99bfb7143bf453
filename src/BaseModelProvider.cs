/// <summary>
/// Chains a storage driver and a strategy wrapper into asynchronous load, save and delete
/// pipelines. A load has the driver fetch raw data and the wrapper turn it into models; a save has
/// the wrapper prepare models and the driver write them; a delete has the wrapper prepare the
/// deletion and the driver save it. Each step subscribes its handler just before starting the call,
/// and each handler unsubscribes first, so a handler fires once per request and handlers don't pile
/// up across requests. Load and save handlers read CurrentLoadingRequest or CurrentSavingRequest
/// and depend on the base class keeping that request set until Finish is called. Null data or null
/// prepared models end the request early with a null or failed result.
/// </summary>
public class BaseModelProvider : AbstractModelProvider
{
    public readonly AbstractModelProviderStorageDriver storageDriver;
    public readonly AbstractModelProviderStrategyWrapper strategyWrapper;
    
    public BaseModelProvider (AbstractModelProviderStorageDriver storageDriver, AbstractModelProviderStrategyWrapper strategyWrapper) 
    {
        this.storageDriver = storageDriver;
        this.strategyWrapper = strategyWrapper;
    }

    /// <summary>
    /// Passes the lookup straight through to the strategy wrapper.
    /// </summary>
    public AbstractModelProviderStrategy GetStrategyForType (string type)
    {
        return strategyWrapper.GetStrategyForType (type);
    }

    protected override void ProcessLoadRequest (ModelProviderLoadingRequest request)
    {
        // Subscribing before beginLoadData means an event raised synchronously inside that call is
        // still caught.
        storageDriver.dataLoadingEventHandler += OnStorageDriverDataLoadingEvent;
        // The filters come from CurrentLoadingRequest, not from the request parameter.
        storageDriver.beginLoadData (CurrentLoadingRequest.modelTypesAndFilters);
    }

    private void OnStorageDriverDataLoadingEvent (object sender, ModelProviderStorageDriver_LoadingDataEventArgs eArgs)
    {
        AbstractModelProviderStorageDriver returnedStorageDriver = (AbstractModelProviderStorageDriver)sender;
        // Detaches from the sender so that the next load request gets a fresh single subscription.
        returnedStorageDriver.dataLoadingEventHandler -= OnStorageDriverDataLoadingEvent;

        // Null data ends the request with null models and skips the strategy step.
        if (eArgs.data != null)
        {
            strategyWrapper.modelLoadingEventHandler += OnStrategyWrapperModelLoadingEvent;
            strategyWrapper.beginLoadModels (CurrentLoadingRequest.modelTypesAndFilters, eArgs.data);
        } else
        {
            FinishLoadRequest (new ModelProvider_ModelsLoadingEventArgs (null, CurrentLoadingRequest.requestId));
        }
    }

    private void OnStrategyWrapperModelLoadingEvent (object sender, ModelProviderStrategyWrapper_ModelsLoadingEventArgs eArgs)
    {
        AbstractModelProviderStrategyWrapper returnedStrategy = (AbstractModelProviderStrategyWrapper)sender;
        returnedStrategy.modelLoadingEventHandler -= OnStrategyWrapperModelLoadingEvent;

        // The wrapper's models are passed through unchanged, including null.
        FinishLoadRequest (new ModelProvider_ModelsLoadingEventArgs (eArgs.models, CurrentLoadingRequest.requestId));
    }

    protected override void ProcessSaveRequest (ModelProviderSavingRequest request)
    {
        strategyWrapper.modelPreparingEventHandler += OnStrategyWrapperModelPreparingEvent;
        strategyWrapper.beginPrepareModels (CurrentSavingRequest.models); 
    }

    private void OnStrategyWrapperModelPreparingEvent (object sender, ModelProviderStrategyWrapper_ModelsSavingingEventArgs eArgs)
    {
        AbstractModelProviderStrategyWrapper returnedStrategy = (AbstractModelProviderStrategyWrapper)sender;
        returnedStrategy.modelPreparingEventHandler -= OnStrategyWrapperModelPreparingEvent;

        // Only prepared models go to storage; null fails the save and reports the original models.
        if (eArgs.preparedModels != null)
        {
            storageDriver.dataSavingEventHandler += OnStrategyWrapperModelSavingEvent;
            storageDriver.beginSaveData (eArgs.preparedModels);
        } else 
        {
            FinishSaveRequest (new ModelProvider_ModelsSavingEventArgs (CurrentSavingRequest.models, CurrentSavingRequest.requestId, ModelProvider_ModelsSavingEventArgs.SavingResult.fail));
        }
    }

    private void OnStrategyWrapperModelSavingEvent (object sender, ModelProviderStorageDriver_SavingDataEventArgs eArgs)
    {
        AbstractModelProviderStorageDriver storageDriver = (AbstractModelProviderStorageDriver)sender;
        storageDriver.dataSavingEventHandler -= OnStrategyWrapperModelSavingEvent;

        // The result starts as success and changes only when the driver reports fail explicitly.
        ModelProvider_ModelsSavingEventArgs providerEventArgs = new ModelProvider_ModelsSavingEventArgs (CurrentSavingRequest.models, CurrentSavingRequest.requestId, ModelProvider_ModelsSavingEventArgs.SavingResult.success);

        if (eArgs.result == ModelProviderStorageDriver_SavingDataEventArgs.SavingResult.fail)
            providerEventArgs.savingResult = ModelProvider_ModelsSavingEventArgs.SavingResult.fail;

        FinishSaveRequest (providerEventArgs);
    }

    protected override void ProcessDeleteRequest (ModelProviderDeletingRequest modelProviderDeletingRequest)
    {
        strategyWrapper.OnModelsDeletionPrepared += OnDeletionPrepared;
        strategyWrapper.beginPrepareDeletion (modelProviderDeletingRequest.models);
    }

    /// <summary>
    /// A null deletion object or null prepared models fail the delete without touching storage.
    /// </summary>
    private void OnDeletionPrepared (ModelsDeletion obj)
    {
        strategyWrapper.OnModelsDeletionPrepared -= OnDeletionPrepared;

        if (obj != null &&  obj.preparedModels != null) {
            storageDriver.dataSavingEventHandler += OnDeletionSaved;
            storageDriver.beginSaveData (obj.preparedModels); 
        } else {
            FinishDeleteRequest (false);
        }
    }

    private void OnDeletionSaved (object sender, ModelProviderStorageDriver_SavingDataEventArgs e)
    {
        // Unsubscribes through the field rather than the sender, unlike the other handlers.
        storageDriver.dataSavingEventHandler -= OnDeletionSaved;

        // Any driver result other than success counts as a failed delete.
        FinishDeleteRequest (e.result == ModelProviderStorageDriver_SavingDataEventArgs.SavingResult.success);
    }
}
