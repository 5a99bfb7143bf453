/*
 * Splits each load, save or delete request by model type across the sub-providers registered in
 * Init, starts every distinct sub-provider, then waits for all of their completion callbacks
 * before reporting one merged result through FinishLoadRequest, FinishSaveRequest or
 * FinishDeleteRequest. A counter per operation tracks the sub-providers still outstanding, and an
 * accumulator per operation gathers their results; both are reset when the counter reaches zero.
 * Init must run before any request, since the lookup maps are set only there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CompositeModelProvider : AbstractModelProvider {

    /// <summary>
    /// Maps each model type to the provider that handles it; several types may share one provider.
    /// </summary>
    Dictionary<Type, AbstractModelProvider> providersDictionary;
    int providersLoadingWaiting = 0;
    int ProvidersSavingWaiting = 0;
    int providersDeletingWaiting = 0;
    ModelProvider_ModelsLoadingEventArgs loadingArgs;
    ModelProvider_ModelsSavingEventArgs savingArgs;
    /// <summary>
    /// Distinct providers taken from providersDictionary, so a provider serving several types is
    /// subscribed, counted and started once per request: three types served by two providers give a
    /// wait count of two, not three.
    /// </summary>
    HashSet<AbstractModelProvider> providersHash;
    bool deletingSuccess = true;

    public CompositeModelProvider() : base() {
    }

    public void Init(Dictionary<Type, AbstractModelProvider> providers) {
        providersDictionary = providers;
        providersHash = new HashSet<AbstractModelProvider>(providersDictionary.Values);
    }

    /// <summary>
    /// Handlers are attached and the counter raised before any BeginLoadModels call, so a
    /// sub-provider that completes synchronously still finds its handler and a nonzero count.
    /// </summary>
    protected override void ProcessLoadRequest(ModelProviderLoadingRequest loadingRequest) {
        foreach(AbstractModelProvider provider in providersHash) {
            provider.OnModelsLoadingComplete += Pr_OnModelsLoadingComplete;
            providersLoadingWaiting++;
        }

        var subDictionaries = BuildSubDictionaries(loadingRequest.modelTypesAndFilters);

        // Every provider in providersHash gets a begin call, even with an empty sub-dictionary,
        // because each one's completion callback is needed to bring the counter to zero.
        foreach(var providerAndDictionary in subDictionaries) {
            providerAndDictionary.Key.BeginLoadModels(providerAndDictionary.Value, loadingRequest.requestId);
        }
    }

    protected override void ProcessSaveRequest(ModelProviderSavingRequest savingRequest) {
        var subDictionaries = BuildSubDictionaries(savingRequest.models);

        foreach(AbstractModelProvider provider in providersHash) {
            provider.OnModelsSavingComplete += Pr_OnModelsSavingComplete;
            ProvidersSavingWaiting++;
        }

        foreach(var providerAndDictionary in subDictionaries) {
            providerAndDictionary.Key.BeginSaveModels(providerAndDictionary.Value,  savingRequest.requestId);
        }
    }

    protected override void ProcessDeleteRequest(ModelProviderDeletingRequest deletingRequest) {
        foreach(AbstractModelProvider provider in providersHash) {
            provider.OnModelsDeletingComplete += Pr_OnModelsDeletingComplete;
            providersDeletingWaiting++;
        }

        var subDictionaries = BuildSubDictionaries(deletingRequest.models);

        foreach(var providerAndDictionary in subDictionaries) {
            providerAndDictionary.Key.BeginDeleteModels(providerAndDictionary.Value, deletingRequest.requestId);
        }
    }

    /// <summary>
    /// Builds one sub-map per distinct provider, each seeded empty, then routes each type entry to
    /// the provider found for it in providersDictionary; a type with no entry there makes the
    /// indexer throw KeyNotFoundException. The second overload does the same for list-valued maps.
    /// </summary>
    Dictionary<AbstractModelProvider, Dictionary<Type, object>> BuildSubDictionaries(Dictionary<Type, object> models) {
        Dictionary<AbstractModelProvider, Dictionary<Type, object>> result = new Dictionary<AbstractModelProvider, Dictionary<Type, object>>();        

        foreach(AbstractModelProvider provider in providersHash) {
            result.Add(provider, new Dictionary<Type, object>());
        }

        foreach(var pair in models) {
            result[providersDictionary[pair.Key]].Add(pair.Key, pair.Value);
        }

        return result;
    }

    Dictionary<AbstractModelProvider, Dictionary<Type, List<object>>> BuildSubDictionaries(Dictionary<Type, List<object>> models) {
        Dictionary<AbstractModelProvider, Dictionary<Type, List<object>>> result = new Dictionary<AbstractModelProvider, Dictionary<Type, List<object>>>();        

        foreach(AbstractModelProvider provider in providersHash) {
            result.Add(provider, new Dictionary<Type, List<object>>());
        }

        foreach(var pair in models) {
            result[providersDictionary[pair.Key]].Add(pair.Key, pair.Value);
        }

        return result;
    }

    /// <summary>
    /// Runs once per sub-provider and unsubscribes the sender, so the next request does not invoke
    /// this handler twice for that provider.
    /// </summary>
    void Pr_OnModelsLoadingComplete(object sender, ModelProvider_ModelsLoadingEventArgs e) {
        if(sender != null) {
            ((AbstractModelProvider)sender).OnModelsLoadingComplete -= Pr_OnModelsLoadingComplete;
        }
        if(loadingArgs == null) {
            loadingArgs = new ModelProvider_ModelsLoadingEventArgs(new Dictionary<Type, List<object>>(), null);
        }
        providersLoadingWaiting--;
        // requestId is overwritten by each callback, so the id from the last provider to report is
        // the one passed on.
        loadingArgs.requestId = e.requestId;
        if(e.models != null) {
            foreach(KeyValuePair<Type, List<object>> pair in e.models) {
                // Entries from all providers are combined into one map; Dictionary.Add throws if
                // two callbacks report the same type.
                loadingArgs.models.Add(pair.Key, pair.Value);
            }
        }
        if(providersLoadingWaiting <= 0) {
            ModelProvider_ModelsLoadingEventArgs eventArgs = loadingArgs;
            // The accumulator is cleared before FinishLoadRequest, so a request started during
            // that call builds a fresh one.
            loadingArgs = null;
            FinishLoadRequest(eventArgs);
        }
    }

    void Pr_OnModelsSavingComplete(object sender, ModelProvider_ModelsSavingEventArgs e) {
        if(sender != null) {
            ((AbstractModelProvider)sender).OnModelsSavingComplete -= Pr_OnModelsSavingComplete;
        }
        if(savingArgs == null) {
            // The first callback creates the accumulator, and its requestId and result become the
            // starting values.
            savingArgs = new ModelProvider_ModelsSavingEventArgs(new Dictionary<Type, List<object>>(), e.requestId, e.savingResult);
        }
        ProvidersSavingWaiting--;
        foreach(var pair in e.models) {
            // Lists for a type already present are concatenated; otherwise the reported list is
            // stored as it is.
            if(savingArgs.models.ContainsKey(pair.Key) && savingArgs.models[pair.Key] != null){
                savingArgs.models[pair.Key].AddRange(pair.Value);
            } else {
                savingArgs.models[pair.Key] = pair.Value;
            }
        }
        // The merged result is the AND of every provider's result, so a single false makes it
        // false.
        savingArgs.savingResult &= e.savingResult;
        if(ProvidersSavingWaiting <= 0) {
            ModelProvider_ModelsSavingEventArgs eventArgs = savingArgs;
            savingArgs = null;
            FinishSaveRequest(eventArgs);
        }
    }

    /// <summary>
    /// Same countdown as loading, with success ANDed across providers; the flag starts at true and
    /// is reset to true, so an operation where all providers succeed reports true.
    /// </summary>
    void Pr_OnModelsDeletingComplete(bool isSuccess, object sender) {
        if(sender != null) {
            ((AbstractModelProvider)sender).OnModelsDeletingComplete -= Pr_OnModelsDeletingComplete;
        }
        deletingSuccess &= isSuccess;
        providersDeletingWaiting--;
        if(providersDeletingWaiting <= 0) {
            bool success = deletingSuccess;
            deletingSuccess = true;
            FinishDeleteRequest(success);
        }
    }
}
