/*
 * Lazily creates one persistent GameObject that hosts the manager, seeds a shared header
 * dictionary with a JSON Accept header, and gives each new NetworkRequest its own copy of those
 * headers.
 */
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;
using System.Collections;

public class NetworkRequestManager : MonoBehaviour
{
    private static NetworkRequestManager self;
    private Dictionary<string, string> _headers = new Dictionary<string, string>();


    public static NetworkRequestManager getInstance()
    {
        if (NetworkRequestManager.self == null)
        {
            GameObject gameObject = new GameObject("networkRequestManager");
            DontDestroyOnLoad(gameObject);
            self = gameObject.AddComponent<NetworkRequestManager>();
            self.init();
        }
        return NetworkRequestManager.self;
    }

    public Dictionary<string, string> headers
    {
        get{return _headers;}
    }

    void init()
    {
        _headers.Add("Accept", "application/json");
    }

    public NetworkRequest getNetworkRequestInstance()
    {
        // Hashtable copies the entries, so header changes made after this call do not reach the
        // request.
        return new NetworkRequest(new Hashtable(_headers));
    }
}
