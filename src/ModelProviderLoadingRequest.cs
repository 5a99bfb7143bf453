using System;
using System.Collections.Generic;
using Utils.RequestQueue;

public class ModelProviderLoadingRequest : IRequest
{
	/// <summary>
	/// The keys are the model types to load, the values their filters; both are set only here.
	/// </summary>
	public ModelProviderLoadingRequest(Dictionary<Type, object> modelTypesAndFilters, object requestId)
	{
		this.modelTypesAndFilters = modelTypesAndFilters;
		this.requestId = requestId;
	}

	public event Action<IRequest> HasBeenProcessedEventHandler;
	public Dictionary<Type, object> modelTypesAndFilters { get; private set; }
	public object requestId { get; private set; }

	public void OnProcessed()
	{
		if (HasBeenProcessedEventHandler != null) {
			HasBeenProcessedEventHandler(this);
		}
	}
}
