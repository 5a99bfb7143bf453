/*
 * Passes url, post parameters and receiver to the base request adapter and keeps the level id
 * alongside.
 */
using System.Collections.Generic;

public class NetworkRequestAdapter : Utils.RequestQueue.AbstractNetworkRequestAdapter
{
    public readonly int levelId;

    public NetworkRequestAdapter(string url, Dictionary<string, string> postParams, NetworkRequestAdapterReceiver receiver, int levelId) : base(url, postParams, receiver)
    {
        this.levelId = levelId;
    }
}
