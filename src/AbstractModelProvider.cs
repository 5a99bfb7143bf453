/*
 * Every Begin* method only wraps its arguments in a request and adds it to the queue, and the work
 * starts later in ProccessRequest. ProccessRequest sets IsBusy, stores the request in the matching
 * Current*Request property and calls the subclass's Process* method. The subclass ends the work by
 * calling the matching Finish* method. Finish* clears that property, raises the completion event
 * and then goes through OnRequestFinished, which marks the request processed, clears IsBusy and
 * raises IdleEventHandler.
 */
using System;
using System.Collections.Generic;
using Utils.RequestQueue;

/// <summary>
/// Загружает, сохраняет и удаляет модели по запросам. Запросы выстраиваются в очередь и
/// обрабатываются по одному: следующий начинается только после Finish* текущего, поэтому
/// наследники могут держать состояние запроса в полях и в Current*Request.
/// </summary>
public abstract class AbstractModelProvider : IService
{
	/// <summary>
	/// None of the Begin* methods process a request directly; each one only adds to this queue.
	/// </summary>
	private readonly IRequestQueue requestQueue;

	protected AbstractModelProvider()
	{
		requestQueue = new BaseRequestQueue(this);
	}

	public event EventHandler<ModelProvider_ModelsLoadingEventArgs> OnModelsLoadingComplete;
	public event EventHandler<ModelProvider_ModelsSavingEventArgs> OnModelsSavingComplete;
	/// <summary>
	/// Raised with the result and this provider.
	/// </summary>
	public event Action<bool, object> OnModelsDeletingComplete;

	public event Action IdleEventHandler;

	public bool IsBusy { get; private set; }

	protected ModelProviderLoadingRequest CurrentLoadingRequest { get; private set; }
	protected ModelProviderSavingRequest CurrentSavingRequest { get; private set; }
	protected ModelProviderDeletingRequest CurrentDeletingRequest { get; private set; }

	public void BeginLoadModels(Dictionary<Type, object> modelTypesAndFilters, object requestId)
	{
		requestQueue.AddRequest(new ModelProviderLoadingRequest(modelTypesAndFilters, requestId));
	}

	public void BeginSaveModels(Dictionary<Type, List<object>> models, object requestId)
	{
		requestQueue.AddRequest(new ModelProviderSavingRequest(models, requestId));
	}

	public void BeginDeleteModels(Dictionary<Type, List<object>> models, object requestId)
	{
		requestQueue.AddRequest(new ModelProviderDeletingRequest(models, requestId));
	}

	/// <summary>
	/// A request that is neither a loading nor a saving request is cast to the deleting type, so
	/// any other request type throws InvalidCastException here.
	/// </summary>
	public void ProccessRequest(IRequest request)
	{
		IsBusy = true;
		if (request is ModelProviderLoadingRequest)
		{
			CurrentLoadingRequest = (ModelProviderLoadingRequest)request;
			ProcessLoadRequest(CurrentLoadingRequest);
		}
		else if (request is ModelProviderSavingRequest)
		{
			CurrentSavingRequest = (ModelProviderSavingRequest)request;
			ProcessSaveRequest(CurrentSavingRequest);
		}
		else
		{
			CurrentDeletingRequest = (ModelProviderDeletingRequest)request;
			ProcessDeleteRequest(CurrentDeletingRequest);
		}
	}

	protected abstract void ProcessLoadRequest(ModelProviderLoadingRequest loadingRequest);

	protected abstract void ProcessSaveRequest(ModelProviderSavingRequest savingRequest);

	protected abstract void ProcessDeleteRequest(ModelProviderDeletingRequest deletingRequest);

	protected void FinishLoadRequest(ModelProvider_ModelsLoadingEventArgs eventArgs)
	{
		// The request is read and the property cleared before the event fires, so a handler sees
		// no current loading request while OnRequestFinished still gets the finished one.
		IRequest request = CurrentLoadingRequest;
		CurrentLoadingRequest = null;
		if (OnModelsLoadingComplete != null)
		{
			OnModelsLoadingComplete(this, eventArgs);
		}
		OnRequestFinished(request);
	}

	protected void FinishSaveRequest(ModelProvider_ModelsSavingEventArgs eventArgs)
	{
		IRequest request = CurrentSavingRequest;
		CurrentSavingRequest = null;
		if (OnModelsSavingComplete != null)
		{
			OnModelsSavingComplete(this, eventArgs);
		}
		OnRequestFinished(request);
	}

	protected void FinishDeleteRequest(bool isSuccess)
	{
		IRequest request = CurrentDeletingRequest;
		CurrentDeletingRequest = null;
		if (OnModelsDeletingComplete != null)
		{
			// Unlike the loading and saving events, this one passes the result first and the
			// sender second.
			OnModelsDeletingComplete(isSuccess, this);
		}
		OnRequestFinished(request);
	}

	/// <summary>
	/// Requests added from the completion handlers wait in the queue until this point.
	/// </summary>
	private void OnRequestFinished(IRequest request)
	{
		if (request != null)
		{
			request.OnProcessed();
		}
		// IsBusy stays true until OnProcessed has returned.
		IsBusy = false;
		if (IdleEventHandler != null)
		{
			IdleEventHandler();
		}
	}
}
