/*
 * Model provider that serves iso models from IsoObjectsModelCollection under the IsoModel key. It
 * reports every save as successful without storing anything, and treats a delete as successful
 * only when it carries no models.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class IsoModelsProvider : AbstractModelProvider
{

    override protected void ProcessLoadRequest(ModelProviderLoadingRequest loadingRequest)
    {
        var result = new List<object>();
        var list = IsoObjectsModelCollection.Instance.GetIsoModels();
        foreach (var obj in list)
        {
            result.Add(obj);
            // A model with a null name gets a single space instead.
            if(obj.name == null)
            {
                obj.name = " ";
            }
        }

        var models = new Dictionary<Type, List<object>>();
        models.Add(typeof(IsoModel), result);
        FinishLoadRequest(new ModelProvider_ModelsLoadingEventArgs(models, loadingRequest.requestId));
    }

    override protected void ProcessSaveRequest(ModelProviderSavingRequest savingRequest)
    {
        FinishSaveRequest(new ModelProvider_ModelsSavingEventArgs(savingRequest.models, savingRequest.requestId,
            ModelProvider_ModelsSavingEventArgs.SavingResult.success));
    }

    override protected void ProcessDeleteRequest(ModelProviderDeletingRequest deletingRequest)
    {
        // An empty delete request succeeds; any request that contains models is reported as
        // failed.
        bool isOK = deletingRequest.models.Count == 0;
        FinishDeleteRequest(isOK);
    }
}
