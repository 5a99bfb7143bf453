/*
 * Builds the device login, logout and ping requests for the base authorization API, and keeps the
 * shared request manager's Authorization header in step with the session. SendLoginRequest gathers
 * the device id, social user id, network tag, app version and merge direction into a JSON body and
 * posts it to /mobile/auth. On success, the returned token is installed as a Bearer header before
 * the base success handling runs. Logout removes that header before its base handling, and pings
 * use PUT on /ping.
 */
using System;
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;
using Assets.Modules.utils.singletone;
using SocialClientModule;

namespace Assets.scripts.moduleImplementations.ServerApi
{
    public class CommonAuthorizationServerApi : BaseAuthorizationServerApi
    {
        private readonly string deviceId;
        private readonly string installReferrer;

        /// <summary>
        /// installReferrer defaults to an empty string, which SendLoginRequest treats as absent and
        /// leaves out of the body.
        /// </summary>
        public CommonAuthorizationServerApi(string deviceId, float pingPeriod, string hostUrl, string installReferrer = "")
            : base(pingPeriod, hostUrl)
        {
            this.deviceId = deviceId;
            this.installReferrer = installReferrer;
        }

		#region implemented abstract members of BaseAuthorizationServerApi

		protected override void SendLoginRequest(Action<string> onSuccessRequestCallback, 
		                                         Action<NetworkRequest.NetworkRequestError> OnLoginFailedCompleted, MergeDirection mergeDirection)
		{
			ISocialNetworkService networkService = (ISocialNetworkService)ComponentProvider.GetProviderComponent(typeof (ISocialNetworkService));
			JSONClass content = new JSONClass();
			content["deviceId"] = deviceId;
			// With no signed-in social user, the id is sent as an empty string rather than
			// omitted.
			content["socialUserId"] = networkService.User == null ? string.Empty : networkService.User.Id;
			content["network"] = networkService.SocialNetworkTag;

			content["version"] = UnityEngine.Application.version;

			// Every login request carries clientMergeAware set to true, whatever the merge
			// direction.
			content["clientMergeAware"].AsBool = true;
			
			// Only UseDevice and UseServer add a mergeDirection key; any other value sends the
			// request without one.
			if (mergeDirection == MergeDirection.UseDevice)
			{
				content["mergeDirection"] = "use_device";
			} 
			else if ( mergeDirection ==  MergeDirection.UseServer)
			{
				content["mergeDirection"] = "use_server";
			}

			DebugConsole.Log("Login request - social login uid :: " + ((networkService.User == null) ? "user is null" : networkService.User.Id), UnityEngine.LogType.Log, false);

			if (!String.IsNullOrEmpty (installReferrer)) {
				content ["installReferrer"] = installReferrer;
			}
			
			// Login and logout use the same path and differ only by the POST and DELETE verbs.
			SendNetworkRequest("/mobile/auth", RequestType.POST, content.ToString(), 
			                   onSuccessRequestCallback, OnLoginFailedCompleted);
		}

		protected override void OnLoginSuccessCompleted(JSONNode answerJson)
		{
			// A missing or null token counts as a failed login: the failure handler runs, base
			// success handling is skipped and no header is set.
			if(JSON.IsNull(answerJson, "token"))
			{
				OnLoginFailedCompleted(new ServerApiError(string.Empty, "answerJson has not token field"));
				return;
			}
			
			// set Authorization header
			System.Collections.Generic.Dictionary<string, string> headers = NetworkRequestManager.getInstance().headers;
			// For example, a token "abc" becomes the header value "Bearer abc".
			string token = "Bearer " + (string)answerJson["token"];
			// Overwriting an existing entry avoids the exception Dictionary.Add throws on a
			// duplicate key when a second login succeeds.
			if(headers.ContainsKey("Authorization"))
			{
				headers["Authorization"] = token;
			}
			else
			{
				headers.Add("Authorization", token);
			}
			
			base.OnLoginSuccessCompleted(answerJson);
		}
		
		protected override void SendLogoutRequest(Action<string> onSuccessRequestCallback, Action<NetworkRequest.NetworkRequestError> onFailedRequestCallback)
		{
			// Reads Target and Method of the success callback for the log line, so the callback
			// must not be null here.
			DebugConsole.Log("Sending Logout request \n successCallback" + onSuccessRequestCallback.Target + "." + onSuccessRequestCallback.Method.Name, UnityEngine.LogType.Log, false);
			SendNetworkRequest("/mobile/auth", RequestType.DELETE, null, onSuccessRequestCallback,
			                   onFailedRequestCallback);
		}

		protected override void OnLogoutSuccessCompleted(JSONNode answerJson)
		{
			// The header is removed before base logout handling runs; Dictionary.Remove just
			// returns false if no header was set.
			NetworkRequestManager.getInstance().headers.Remove("Authorization");
			
			base.OnLogoutSuccessCompleted(answerJson);
		}

		protected override void SendPingRequest(Action<string> onSuccessRequestCallback, Action<NetworkRequest.NetworkRequestError> onFailedRequestCallback)
		{
			SendNetworkRequest("/ping", RequestType.PUT, null, onSuccessRequestCallback, onFailedRequestCallback);
		}

		#endregion
	}
}
