/*
 * Carries the models to delete, grouped by model type, with a caller-chosen request id;
 * OnProcessed notifies any subscribers, passing the request itself, and does nothing when none are
 * attached.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Utils.RequestQueue;
using PixelCrushers.DialogueSystem;

public class ModelProviderDeletingRequest : IRequest
{
	public ModelProviderDeletingRequest(Dictionary<Type, List<object>> models, object requestId)
	{
		this.models = models;
		this.requestId = requestId;
	}




	public event Action<IRequest> HasBeenProcessedEventHandler;
	public Dictionary<Type, List<object>> models { get; private set; }
	public object requestId { get; private set; }

	public void OnProcessed()
	{
		if (HasBeenProcessedEventHandler != null) {
			HasBeenProcessedEventHandler(this);
		}
	}

}
