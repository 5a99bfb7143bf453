/*
 * Sends sync requests to the server's /mobile/modifications endpoint. A POST carrying the
 * latestAppliedModifications string fetches modifications, and a PUT carrying serialized
 * modifications uploads them. Both go through WaitAndRun with the caller's success and failure
 * callbacks.
 */
using System;
using Assets.modules.utils.Json;
using Assets.modules.ServerApi;
using Assets.scripts.moduleImplementations.ServerApi;

namespace UserDataSync
{
	public class ModificationsSyncServerApi : CommonAuthorizedServerApi
	{
		public ModificationsSyncServerApi(IAuthorizationServerApi authServerApi, string hostUrl) : base(authServerApi, hostUrl)
		{
		}

		protected override bool IsAbleToRun()
		{
			// Requests are allowed only while the session is Opened or WaitingForSync.
			return authServerApi.CurrentSessionState == SessionState.Opened ||
				authServerApi.CurrentSessionState == SessionState.WaitingForSync;
		}

		public void GetModificationsFromServer(string latestAppliedModifications, Action<JSONNode> successCallback, Action<ServerApiError> failCallback)
		{
			WaitAndRun(DoGetModificationsRequest, new ServerApiCallbacks(successCallback, failCallback), latestAppliedModifications);
		}
		
		public void SendModificationsToServer(string modifications, Action<JSONNode> successCallback, Action<ServerApiError> failCallback)
		{
			WaitAndRun(DoSendModificationsRequest, new ServerApiCallbacks(successCallback, failCallback), modifications);
		}

		void DoGetModificationsRequest(ServerApiCallbacks cbs, object latestAppliedModifications)
		{
			// The payload arrives as object and is cast back with as, so a non-string payload is
			// sent as null.
			SendNetworkRequest("/mobile/modifications", RequestType.POST, latestAppliedModifications as string, cbs, OnSuccessRequest, OnFailedRequest);
		}
		
		void DoSendModificationsRequest(ServerApiCallbacks cbs, object modifications)
		{
			SendNetworkRequest("/mobile/modifications", RequestType.PUT, modifications as string, cbs, OnSuccessRequest, OnFailedRequest);
		}
	}
}
