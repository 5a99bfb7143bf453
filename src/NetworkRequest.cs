using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// One HTTP request to a game server. With form fields it is sent as a POST form, without them as
/// a GET; the headers given at creation go with it. The answer text or the error reaches the
/// receiver on the main thread, once.
/// </summary>
public class NetworkRequest
{
	/// <summary>
	/// Gets the result of a request: the answer text, or the reason it failed.
	/// </summary>
	public interface NetworkRequestResiver
	{
		void onSuccessRequest(NetworkRequest request, string answer);

		void onFailureRequest(NetworkRequest request, NetworkRequestError error);
	}

	public enum NetworkRequestError
	{
		/// <summary>
		/// The server refused a client that sent no token (HTTP 401 without Authorization).
		/// </summary>
		REQUEST_CREATE_CLIENT_ERROR,
		/// <summary>
		/// The server refused the token the request carried (HTTP 401 with Authorization).
		/// </summary>
		InvalidToken,
		/// <summary>
		/// No answer: the host was not reached, the connection broke or the time ran out.
		/// </summary>
		REQUEST_NETWORK_ERROR,
		/// <summary>
		/// The server answered with any other HTTP error status.
		/// </summary>
		REQUEST_SERVER_ERROR
	}

	// seconds
	private const int REQUEST_TIMEOUT = 30;
	private const string AUTHORIZATION_HEADER = "Authorization";

	private readonly Hashtable headers;

	public NetworkRequest(Hashtable headers)
	{
		this.headers = headers;
	}

	public void send(string url, NetworkRequestResiver receiver)
	{
		send(url, null, receiver);
	}

	/// <summary>
	/// The request runs on the request manager's object, so it goes on across scene loads.
	/// </summary>
	public void send(string url, Dictionary<string, string> args, NetworkRequestResiver receiver)
	{
		NetworkRequestManager.getInstance().StartCoroutine(DoSend(url, args, receiver));
	}

	private IEnumerator DoSend(string url, Dictionary<string, string> args, NetworkRequestResiver receiver)
	{
		UnityWebRequest request;
		if (args == null)
		{
			request = UnityWebRequest.Get(url);
		}
		else
		{
			WWWForm form = new WWWForm();
			foreach (KeyValuePair<string, string> arg in args)
			{
				form.AddField(arg.Key, arg.Value);
			}
			request = UnityWebRequest.Post(url, form);
		}

		foreach (DictionaryEntry header in headers)
		{
			request.SetRequestHeader((string)header.Key, (string)header.Value);
		}
		request.timeout = REQUEST_TIMEOUT;

		yield return request.SendWebRequest();

		if (request.isNetworkError)
		{
			Debug.LogWarning(string.Format("request to {0} failed: {1}", url, request.error));
			receiver.onFailureRequest(this, NetworkRequestError.REQUEST_NETWORK_ERROR);
		}
		else if (request.isHttpError)
		{
			Debug.LogWarning(string.Format("request to {0} failed: {1}", url, request.error));
			if (request.responseCode == 401)
			{
				receiver.onFailureRequest(this, headers.ContainsKey(AUTHORIZATION_HEADER) ? NetworkRequestError.InvalidToken : NetworkRequestError.REQUEST_CREATE_CLIENT_ERROR);
			}
			else
			{
				receiver.onFailureRequest(this, NetworkRequestError.REQUEST_SERVER_ERROR);
			}
		}
		else
		{
			receiver.onSuccessRequest(this, request.downloadHandler.text);
		}
		request.Dispose();
	}
}
