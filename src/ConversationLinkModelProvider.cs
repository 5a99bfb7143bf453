using System;
using System.Collections.Generic;

/// <summary>
/// Supplies the conversation links of the merged models collection; saving writes nothing.
/// </summary>
public class ConversationLinkModelProvider : AbstractModelProvider
{
	protected override void ProcessLoadRequest(ModelProviderLoadingRequest loadingRequest)
	{
		var models = new List<object>();
		foreach (var link in ModelsCollection.Instance.conversationLinks)
		{
			// As for transitions, a null name becomes a single space.
			if (link.name == null)
			{
				link.name = " ";
			}
			models.Add(link);
		}

		Dictionary<Type, List<object>> dict = new Dictionary<Type, List<object>>();
		dict.Add(typeof(ConversationLink), models);
		FinishLoadRequest(new ModelProvider_ModelsLoadingEventArgs(dict, loadingRequest.requestId));
	}

	protected override void ProcessSaveRequest(ModelProviderSavingRequest savingRequest)
	{
		FinishSaveRequest(new ModelProvider_ModelsSavingEventArgs(savingRequest.models, savingRequest.requestId, ModelProvider_ModelsSavingEventArgs.SavingResult.success));
	}

	protected override void ProcessDeleteRequest(ModelProviderDeletingRequest deletingRequest)
	{
		// Succeeds only when no models were asked to be deleted.
		FinishDeleteRequest(deletingRequest.models.Count == 0);
	}
}
