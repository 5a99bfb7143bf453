/// <summary>
/// Gets the result of a queued network request: the answer text, or the reason it failed.
/// </summary>
public interface NetworkRequestAdapterReceiver
{
	void OnRequestSuccess(Utils.RequestQueue.AbstractNetworkRequestAdapter request, string answer);

	void OnRequestFailed(Utils.RequestQueue.AbstractNetworkRequestAdapter request, NetworkRequest.NetworkRequestError error);
}
