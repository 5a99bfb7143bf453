/*
 * Loads OfferModel lists asynchronously for the model-provider framework and handles one load
 * request at a time. ProcessLoadRequest stores the request id, a fresh result dictionary and an
 * enumerator over the requested type/filter pairs. LoadNext then walks those pairs: each pair
 * reads offers.json through OfferModelVersionUtility, and the read callback parses the text and
 * stores the list under the pair's type before moving on. When the pairs run out, the dictionary
 * is reported; an unsupported type or any read or parse failure reports null instead. Save
 * requests are answered at once with a success result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.modules.utils.timer;
using Assets.Modules.utils;
using UnityEngine;

namespace Sales
{
    public class OfferModelProvider : AbstractModelProvider
    {
        /// <summary>
        /// This is non-null while a load is running. A second request that arrives then is logged
        /// and returned from without being finished or queued.
        /// </summary>
        private object requestId;
        private Dictionary<Type, List<object>> loadedModels;
        private IEnumerator enumerator;
        
        public OfferModelProvider()
        {
        }

        protected override void ProcessLoadRequest(ModelProviderLoadingRequest loadingRequest)
        {
            if (requestId != null)
            {
                DebugConsole.Log("OfferModelManager is already loading models", LogType.Error, false);
                return;
            }

            requestId = loadingRequest.requestId;
            loadedModels = new Dictionary<Type, List<object>>();
            // The enumerator must yield KeyValuePair<Type, object> entries, because LoadNext and
            // OnCurrentModelsLoaded cast Current to that type.
            enumerator = loadingRequest.modelTypesAndFilters.GetEnumerator();
            LoadNext();
        }

        protected override void ProcessSaveRequest(ModelProviderSavingRequest savingRequest)
        {
            FinishSaveRequest(new ModelProvider_ModelsSavingEventArgs(savingRequest.models, savingRequest.requestId, ModelProvider_ModelsSavingEventArgs.SavingResult.success));
        }

        protected override void ProcessDeleteRequest(ModelProviderDeletingRequest deletingRequest)
        {
            FinishDeleteRequest(deletingRequest.models.Count == 0);
        }

        private void LoadNext()
        {
            if (!enumerator.MoveNext())
            {
                CompleteLoading(loadedModels);
                return;
            }
            
            var pair = (KeyValuePair<Type, object>) enumerator.Current;
            var modelType = pair.Key;
            var filter = pair.Value;
            
            // Any type other than OfferModel ends the whole request with null, and lists already
            // loaded for earlier pairs are discarded.
            if (modelType != typeof(OfferModel))
            {
                DebugConsole.Log("OfferModelProvider only support OfferModel loading, attempted type: " + modelType.Name, LogType.Error, true);
                CompleteLoading(null);
                return;
            }
            
            
            LoadOfferModels(filter);
        }

        /// <summary>
        /// The parameter shadows the field. The field is cleared with the rest of the state, while
        /// the argument (the collected dictionary, or null) is what listeners receive. Because
        /// state is reset before FinishLoadRequest, the provider already accepts a new request when
        /// listeners run.
        /// </summary>
        private void CompleteLoading(Dictionary<Type, List<object>> loadedModels)
        {
            var s_requestId = requestId;
            requestId = null;
            this.loadedModels = null;
            enumerator = null;

            FinishLoadRequest(new ModelProvider_ModelsLoadingEventArgs(loadedModels, s_requestId));
        }

        private void LoadOfferModels(object filter)
        {
            // Loading continues in ParseOfferModels, which the read callback invokes with the file
            // contents, or with null when copying the file from the bundle fails.
            OfferModelVersionUtility.ReadFromSandBox(ParseOfferModels);
        }

        private void ParseOfferModels(object obj)
        {
            // A null or non-string result, an empty string and JSON that FromJson rejects all end
            // the request with null after a log entry.
            if (obj == null || !(obj is string))
            {
                DebugConsole.Log("Failed to read from offers.json", LogType.Error, false);
                CompleteLoading(null);
                return;
            }

            var jsonString = obj as string;
            if (string.IsNullOrEmpty(jsonString))
            {
                DebugConsole.Log("Loaded offers.json is empy", LogType.Error, false);
                CompleteLoading(null);
                return;
            }
            
            var models = OfferModelVersionUtility.FromJson(jsonString);
            if (models == null)
            {
                DebugConsole.Log("Failed to parse offers", LogType.Error, false);
                CompleteLoading(null);
                return;
            }
            
            OnCurrentModelsLoaded(new List<object>(models));
        }

        private void OnCurrentModelsLoaded(List<object> models)
        {
            // This relies on the enumerator still sitting on the pair that started the read, since
            // only LoadNext advances it. For a request with a single OfferModel pair, the list is
            // stored under typeof(OfferModel), LoadNext finds no further pair, and a one-entry
            // dictionary is reported.
            loadedModels[((KeyValuePair<Type, object>) enumerator.Current).Key] = models;
            LoadNext();
        }
    }
}
