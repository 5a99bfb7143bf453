using System.Collections.Generic;

namespace Utils.RequestQueue
{
    /// <summary>
    /// A network request as an item of a request queue: Send posts the fields to the url, the
    /// result goes to the receiver and then the request counts as processed.
    /// </summary>
    public abstract class AbstractNetworkRequestAdapter : BaseRequest, NetworkRequest.NetworkRequestResiver
    {
        public readonly string url;
        public readonly Dictionary<string, string> postParams;
        private readonly NetworkRequestAdapterReceiver receiver;

        protected AbstractNetworkRequestAdapter(string url, Dictionary<string, string> postParams, NetworkRequestAdapterReceiver receiver)
        {
            this.url = url;
            this.postParams = postParams;
            this.receiver = receiver;
        }

        public void Send()
        {
            NetworkRequestManager.getInstance().getNetworkRequestInstance().send(url, postParams, this);
        }

        public void onSuccessRequest(NetworkRequest request, string answer)
        {
            receiver.OnRequestSuccess(this, answer);
            OnProcessed();
        }

        public void onFailureRequest(NetworkRequest request, NetworkRequest.NetworkRequestError error)
        {
            receiver.OnRequestFailed(this, error);
            OnProcessed();
        }
    }
}
