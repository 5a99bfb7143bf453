/*
 * Wraps the focus-group server calls for an authorized API. Each public method packs its caller's
 * callbacks into ServerApiCallbacks and hands WaitAndRun the private overload of the same name
 * plus its string argument. That overload later casts the object argument back to a string and
 * builds the request. ChangeFG instead sends a form request straight through the shared network
 * request manager.
 */
using System;
using System.Collections.Generic;
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;
using Assets.scripts.moduleImplementations.ServerApi;
using Sales;

public class CommonFocusGroupsServerApi : CommonAuthorizedServerApi
{
	public CommonFocusGroupsServerApi(IAuthorizationServerApi api, string hostUrl)
    : base(api, hostUrl)
	{
	}

	public void GetFocusGroupProducts(string focusGroupId, Action<JSONNode> successCallback, Action<ServerApiError> failCallback)
	{
		// The method group resolves to the private (ServerApiCallbacks, object) overload, and
		// focusGroupId travels as its data argument.
		WaitAndRun(GetFocusGroupProducts,
	               new ServerApiCallbacks(successCallback, failCallback),
	               focusGroupId);
	}

	void GetFocusGroupProducts(ServerApiCallbacks cbs, object data)
	{
		// data must be a string; for example "42" gives GET /focus-group/42.
		SendNetworkRequest("/focus-group/" + (string)data,
		                   RequestType.GET, string.Empty, cbs,
		                   OnSuccessRequest, OnFailedRequest);
	}

	public void UpdateUserFocusGroupId(string newFocusGroupId,Action<JSONNode> successCallback, Action<ServerApiError> failCallback)
	{
		WaitAndRun(UpdateUserFocusGroupId,
		           new ServerApiCallbacks(successCallback, failCallback),
		           newFocusGroupId);

	}

	void UpdateUserFocusGroupId(ServerApiCallbacks cbs, object data)
	{

		JSONClass content = new JSONClass();
		// The body looks like {"focusGroup":"7"} for an id of "7".
		content["focusGroup"] = (string)data;
		SendNetworkRequest("/mobile/user/update-focus-group", RequestType.POST,
		                   content.ToString(),
		                   cbs, OnSuccessRequest, OnFailedRequest);
	}

	public void GetFocusGroupInfo(string focusGroupId, Action<JSONNode> successCallback, Action<ServerApiError> failCallback)
	{
		WaitAndRun(GetFocusGroupInfo,
		           new ServerApiCallbacks(successCallback, failCallback),
		           focusGroupId);
	}


    /// <summary>
    /// Unlike the other calls, this one does not go through WaitAndRun and sends immediately with
    /// the callbacks it is given.
    /// </summary>
    public void ChangeFG(ServerApiCallbacks cbs, string newFGId, string oldFGId)
    {
        NetworkRequest net = NetworkRequestManager.getInstance().getNetworkRequestInstance();

        Dictionary<string, string> data = new Dictionary<string, string>();
        // The verb travels as a form field named _method alongside the previous and next focus
        // group ids.
        data.Add("_method", "POST");
        data.Add("prevFocusGroup", oldFGId);
        data.Add("nextFocusGroup", newFGId);

        net.send(
            hostUrl + "/mobile/user/switch-focus-group",
            data,
            new ServerApiRequestReceiver(cbs, OnSuccessRequest, OnFailedRequest)
        );
    }

    void GetFocusGroupInfo(ServerApiCallbacks cbs, object data)
	{
		// For example, "42" gives GET /focus-group/42/info.
		SendNetworkRequest("/focus-group/" + (string)data + "/info",
		                   RequestType.GET, string.Empty, cbs,
		                   OnSuccessRequest, OnFailedRequest);
	}
}
