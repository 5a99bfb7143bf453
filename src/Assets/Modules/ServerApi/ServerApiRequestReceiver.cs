/*
 * Adapts the network layer's receiver interface to server API callbacks. It holds one
 * ServerApiCallbacks value and two delegates, and on each request outcome passes that value on
 * with either the answer text or a ServerApiError.
 */
using UnityEngine;
using Assets.modules.ServerApi;

namespace Assets.modules.ServerApi
{
	public class ServerApiRequestReceiver : NetworkRequest.NetworkRequestResiver
	{
		System.Action<ServerApiCallbacks, string> onSuccessRequestDelegate;
		System.Action<ServerApiCallbacks, ServerApiError> onFailureRequestDelegate;
		ServerApiCallbacks callbacks;

		public ServerApiRequestReceiver(ServerApiCallbacks callbacks,
										System.Action<ServerApiCallbacks, string> onSuccessRequestDelegate,
		                              System.Action<ServerApiCallbacks, ServerApiError> onFailureRequestDelegate)
		{
			this.onSuccessRequestDelegate = onSuccessRequestDelegate;
			this.onFailureRequestDelegate = onFailureRequestDelegate;
			this.callbacks = callbacks;
		}

		#region RequestManagerResiver implementation

		public void onSuccessRequest (NetworkRequest request, string answer)
		{
			onSuccessRequestDelegate(callbacks, answer);
		}

		public void onFailureRequest (NetworkRequest request, NetworkRequest.NetworkRequestError error)
		{
			// A REQUEST_CREATE_CLIENT_ERROR is reported as BaseServerApi.NotAuthServerApiError.
			// Every other network error becomes BaseServerApi.NetworkErrorServerApiError, so
			// callers only ever see these two errors.
			if (error == NetworkRequest.NetworkRequestError.REQUEST_CREATE_CLIENT_ERROR)
				onFailureRequestDelegate(callbacks, BaseServerApi.NotAuthServerApiError);
			else
				onFailureRequestDelegate(callbacks, BaseServerApi.NetworkErrorServerApiError);
		}

		#endregion
	}
}
