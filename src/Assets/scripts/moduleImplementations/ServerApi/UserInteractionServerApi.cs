using System;
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;
using Assets.scripts.moduleImplementations.ServerApi;

/// <summary>
/// The player's own data on the game server: a link to export it, and deleting it. Each call
/// waits for an opened session.
/// </summary>
public class UserInteractionServerApi : CommonAuthorizedServerApi
{
	const string UserInfoPath = "/mobile/user/info";
	const string UserProgressPath = "/mobile/user/progress";

	public UserInteractionServerApi(IAuthorizationServerApi authServerApi, string hostUrl)
		: base(authServerApi, hostUrl)
	{
	}

	public string GetHostUrl()
	{
		return hostUrl;
	}

	/// <summary>
	/// Answers {"url": path of the export page on this host}.
	/// </summary>
	public void GetUserInfoFromServer(Action<JSONNode> successCallback, Action<ServerApiError> failCallback)
	{
		WaitAndRun(GetUserInfoFromServer, new ServerApiCallbacks(successCallback, failCallback));
	}

	public void DeleteUserInfoFromServer(Action<JSONNode> successCallback, Action<ServerApiError> failCallback)
	{
		WaitAndRun(DeleteUserInfoFromServer, new ServerApiCallbacks(successCallback, failCallback));
	}

	public void DeleteUserProgressFromServer(Action<JSONNode> successCallback, Action<ServerApiError> failCallback)
	{
		WaitAndRun(DeleteUserProgressFromServer, new ServerApiCallbacks(successCallback, failCallback));
	}

	void GetUserInfoFromServer(ServerApiCallbacks cbs, object data)
	{
		SendNetworkRequest(UserInfoPath, RequestType.GET, null, cbs, OnSuccessRequest, OnFailedRequest);
	}

	void DeleteUserInfoFromServer(ServerApiCallbacks cbs, object data)
	{
		SendNetworkRequest(UserInfoPath, RequestType.DELETE, null, cbs, OnSuccessRequest, OnFailedRequest);
	}

	void DeleteUserProgressFromServer(ServerApiCallbacks cbs, object data)
	{
		SendNetworkRequest(UserProgressPath, RequestType.DELETE, null, cbs, OnSuccessRequest, OnFailedRequest);
	}
}
