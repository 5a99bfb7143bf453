/*
 * Supplies every transition in ModelsCollection to the model-provider system. A null name is
 * replaced by a single space on the shared object itself before it is returned. Saves report
 * success without storing anything, and deletes succeed only for an empty request.
 */
using System;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;

public class TransitionModelProvider : AbstractModelProvider
{
	protected override void ProcessLoadRequest(ModelProviderLoadingRequest loadingRequest)
	{
		var models = new List<object>();
		var transitions = ModelsCollection.Instance.transitions;

		foreach (var transition in transitions)
		{
			if (transition.name == null)
			{
				transition.name = " ";
			}
			models.Add(transition);
		}

		Dictionary<Type, List<object>> dict = new Dictionary<Type, List<object>>();
		dict.Add(typeof(Transition), models);
		FinishLoadRequest(new ModelProvider_ModelsLoadingEventArgs(dict, loadingRequest.requestId));
	}

	protected override void ProcessSaveRequest(ModelProviderSavingRequest savingRequest)
	{
		FinishSaveRequest(new ModelProvider_ModelsSavingEventArgs(savingRequest.models, savingRequest.requestId, ModelProvider_ModelsSavingEventArgs.SavingResult.success));
	}

	protected override void ProcessDeleteRequest(ModelProviderDeletingRequest deletingRequest)
	{
		bool success = deletingRequest.models.Count == 0;
		FinishDeleteRequest(success);
	}
}
