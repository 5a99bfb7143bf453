/*
 * Serves conversation models from the shared ModelsCollection: a load request returns every
 * conversation model under the ConversationModel type key, while save and delete requests are
 * completed without touching any storage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using Utils.RequestQueue;

public class ConversationModelProvider : AbstractModelProvider {
    public ConversationModelProvider() {

    }

    protected override void ProcessLoadRequest(ModelProviderLoadingRequest loadingRequest) {
        ////prepare our conversationModels

        List<object> tmpModelsList = new List<object>();

        ModelsCollection dialogueDatabase = ModelsCollection.Instance;


        List<ConversationModel> conversationModels = dialogueDatabase.conversationModels;


        foreach (ConversationModel conversationModel in conversationModels) {
            // A null name is replaced by a single space on the shared model itself, so the change
            // persists in ModelsCollection.Instance.
            if (conversationModel.name == null) {
                conversationModel.name = " ";
            }

            tmpModelsList.Add(conversationModel);
        }



        Dictionary<Type, List<object>> finalLoadingQueue = new Dictionary<Type, List<object>>();

        finalLoadingQueue.Add(typeof(ConversationModel), tmpModelsList);





        FinishLoadRequest(new ModelProvider_ModelsLoadingEventArgs(finalLoadingQueue, loadingRequest.requestId));
    }

    protected override void ProcessSaveRequest(ModelProviderSavingRequest savingRequest) {
        // Reports success and hands back the same models without writing them anywhere.
        FinishSaveRequest(new ModelProvider_ModelsSavingEventArgs(savingRequest.models, savingRequest.requestId, ModelProvider_ModelsSavingEventArgs.SavingResult.success));

    }

    protected override void ProcessDeleteRequest(ModelProviderDeletingRequest deletingRequest) {
        // Passes true only when the request holds no type entries at all.
        FinishDeleteRequest(deletingRequest.models.Count == 0);
    }

}
