/*
 * Forwards the network layer's success and failure notifications to two plain delegates and drops
 * the NetworkRequest argument, so a request can be handled with lambdas instead of a receiver
 * class.
 */
using UnityEngine;
using Assets.modules.ServerApi;

public class NetworkRequestDelegate : NetworkRequest.NetworkRequestResiver
{
	private System.Action<string> onSuccessRequestDelegate;
	private System.Action<NetworkRequest.NetworkRequestError> onFailureRequestDelegate;

	public NetworkRequestDelegate(System.Action<string> onSuccessRequestDelegate,
	                              System.Action<NetworkRequest.NetworkRequestError> onFailureRequestDelegate) {
		this.onSuccessRequestDelegate = onSuccessRequestDelegate;
		this.onFailureRequestDelegate = onFailureRequestDelegate;
	}

	#region RequestManagerResiver implementation
	
	public void onSuccessRequest (NetworkRequest request, string answer)
	{
		onSuccessRequestDelegate(answer);
	}
	
	/// <summary>
	/// The raw NetworkRequestError is passed through unchanged; it is not mapped to a
	/// ServerApiError.
	/// </summary>
	public void onFailureRequest (NetworkRequest request, NetworkRequest.NetworkRequestError error)
	{
		onFailureRequestDelegate(error);
	}
	#endregion
}
