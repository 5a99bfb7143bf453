/*
 * Sends editor API requests for seasons, episodes and levels and passes each raw response string
 * to a callback. The model methods funnel into ApplyServerRequest. It builds form parameters that
 * name the verb in a _method field, builds a URL whose path depth follows the number of id
 * arguments, and sends both through a NetworkRequest. NetworkResponceProvider adapts the request
 * callbacks, so the caller gets the answer on success and null on failure. _networkRequestManager
 * is set in Awake, so requests must come after it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Assets.Scripts.Utils.ServerRequestProvider
{
	public class NetworkResponceProvider: NetworkRequest.NetworkRequestResiver 
	{
		private readonly Action<string> _resultCallBackAction;
		public NetworkResponceProvider(Action<string> resultCallBackAction)
		{
			_resultCallBackAction = resultCallBackAction;
		}
            
		public void onSuccessRequest (NetworkRequest request, string answer)
		{
			// The callback is invoked without a null check, so it must be non-null.
			_resultCallBackAction.Invoke(answer);
		}
            
		public void onFailureRequest(NetworkRequest request, NetworkRequest.NetworkRequestError error)
		{
			_resultCallBackAction.Invoke(null);
			Debug.LogError("Server responce error");
		}
	}

	public class ServerRequestProvider : MonoBehaviour, IServerRequestProvider 
	{
		private enum RequerstMethod
		{
			POST,
			PUT,
			DELETE,
			GET
		}

		private NetworkRequestManager _networkRequestManager;

		private const string Url = "http://203.0.113.10:5021/editor-api";
		private const string InGameDataParameter = "withIngameData";
		private const string AllData = "/all";

		/// <summary>
		/// With no ids this reads the season list.
		/// </summary>
		public void LoadModel(Action<string> requestCallBackAction, Type modelType, object[] parametersObjects = null)
		{
			ApplyServerRequest(requestCallBackAction, modelType, RequerstMethod.GET, null, parametersObjects);      
		}

		public void LoadAllModels(Action<string> requestCallBackAction)
		{
			var controller = new NetworkResponceProvider(requestCallBackAction);
			NetworkRequest myRequest = _networkRequestManager.getNetworkRequestInstance();
			// Sends to the fixed all-data path with no parameter dictionary.
			myRequest.send(Url + AllData, controller);
		}

		public void LoadLevel(Action<string> requestCallBackAction, bool includeInGameData = false, object[] parametersObjects = null)
		{
			// Any non-null data, even false, makes GetRequestParameters add withIngameData=1, so
			// null is passed when includeInGameData is false.
			ApplyServerRequest(requestCallBackAction, typeof(LvlModel), RequerstMethod.GET, includeInGameData ? (object) true : null, parametersObjects); 
		}

		public void SaveModel(Action<string> requestCallBackAction, Type modelType, string data, object[] parametersObjects = null)
		{
			ApplyServerRequest(requestCallBackAction, modelType, RequerstMethod.POST, data, parametersObjects);      
		}

		public void UpdateModel(Action<string> requestCallBackAction, Type modelType, string data, object[] parametersObjects = null)
		{
			ApplyServerRequest(requestCallBackAction, modelType, RequerstMethod.PUT, data, parametersObjects);      
		}

		/// <summary>
		/// Unlike the other methods, the id array has no default, though null is still accepted and
		/// targets the season list.
		/// </summary>
		public void RemoveModel(Action<string> requestCallBackAction, Type modelType, object[] parametersObjects)
		{
			ApplyServerRequest(requestCallBackAction, modelType, RequerstMethod.DELETE, null, parametersObjects);    
		}

		private Dictionary<string, string> GetRequestParameters(RequerstMethod method, object data)
		{
			var parametersDict = new Dictionary<string, string>();
			switch (method)
			{
				case RequerstMethod.DELETE:
					parametersDict.Add("_method", "delete");
					break;
				case RequerstMethod.PUT:
					parametersDict.Add("_method", "put");
					break;
				case RequerstMethod.GET:
					parametersDict.Add("_method", "get");
					if (data != null)
					{
						parametersDict.Add(InGameDataParameter, "1");
					}
					break;
				case RequerstMethod.POST:
					parametersDict.Add("_method", "post");
					// POST data must be a string or null, since any other type makes this cast
					// throw.
					parametersDict.Add("data", (string) data);
					break;
			}

			return parametersDict;
		}

		private void Awake()
		{
			_networkRequestManager = NetworkRequestManager.getInstance();
		}

		private void ApplyServerRequest(Action<string> resultCallBackAction, Type modelType, RequerstMethod requestMethod, object data, params object[] parametersObjects)
		{
			var controller = new NetworkResponceProvider(resultCallBackAction);
			NetworkRequest myRequest = _networkRequestManager.getNetworkRequestInstance();

			var parametersDict = GetRequestParameters(requestMethod, data);
			// A null id array arrives here as a null params array, not as an array holding one
			// null element, and GetServerApiUrl treats it as zero ids.
			var serverUrl = GetServerApiUrl(modelType, parametersObjects);

			myRequest.send(serverUrl, parametersDict, controller);
		}
        

		private string GetServerApiUrl(Type modelType, params object[] arguments)
		{
			var stringBuilder = new StringBuilder(Url);

			// Ids {1, 2, 3} give Url plus "/season/1/episode/2/level/3", and {1} gives Url plus
			// "/season/1/episode". More than three ids leave the bare Url.
			switch (arguments != null ? arguments.Length : 0)
			{
				case 0 :
					stringBuilder.Append("/season");
					break;
				case 1:
					stringBuilder.Append(string.Format("/season/{0}/episode", arguments[0]));
					break;
				case 2 :
					stringBuilder.Append(string.Format("/season/{0}/episode/{1}/level", arguments[0], arguments[1]));
					break;
				case 3 :
					stringBuilder.Append(string.Format("/season/{0}/episode/{1}/level/{2}", arguments[0], arguments[1], arguments[2]));
					break;
            }

			return stringBuilder.ToString();
		}
	}
}
