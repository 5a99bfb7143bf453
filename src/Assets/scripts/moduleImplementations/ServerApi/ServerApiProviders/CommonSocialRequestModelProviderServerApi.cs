/*
 * Lists, creates and removes the player's social requests, all on one path and told apart only by
 * the HTTP method. GET lists them, POST sends the caller's JSON text and DELETE sends the ids.
 * Each public method queues its private twin through WaitAndRun with the callbacks and any
 * payload. The twin casts that payload back to string and sends it.
 */
using System;
using System.Collections.Generic;
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;
using SocialClientModule;

namespace Assets.scripts.moduleImplementations.ServerApi.ServerApiProviders
{
    /// <summary>
    /// Social requests (lives, moves, invites) between players, kept by the game server. Each call
    /// waits for an opened session.
    /// </summary>
    public class CommonSocialRequestModelProviderServerApi : CommonAuthorizedServerApi, ISocialRequestModelProviderServerApi
    {
        const string SocialRequestsPath = "/mobile/social-requests";

        public CommonSocialRequestModelProviderServerApi(IAuthorizationServerApi authServerApi, string hostUrl)
            : base(authServerApi, hostUrl)
        {
        }

        public void GetAllSocialRequests(Action<JSONNode> success, Action<ServerApiError> fail)
        {
            WaitAndRun(GetAllSocialRequests, new ServerApiCallbacks(success, fail));
        }

        public void CreateSocialRequests(string requestsJson, Action<JSONNode> success, Action<ServerApiError> fail)
        {
            // requestsJson is neither parsed nor checked here; the POST gets it unchanged.
            WaitAndRun(CreateSocialRequests, new ServerApiCallbacks(success, fail), requestsJson);
        }

        /// <summary>
        /// The ids travel as a JSON array of numbers.
        /// </summary>
        public void RemoveSocialRequests(List<int> ids, Action<JSONNode> success, Action<ServerApiError> fail)
        {
            // For ids 3 and 8 the data is [3,8]. An empty list sends [], and a null list throws in
            // the foreach.
            JSONArray content = new JSONArray();
            foreach (int id in ids)
            {
                content.Add(new JSONData(id));
            }
            WaitAndRun(RemoveSocialRequests, new ServerApiCallbacks(success, fail), content.ToString());
        }

        void GetAllSocialRequests(ServerApiCallbacks cbs, object data)
        {
            // The listing sends no data, so its object argument is ignored.
            SendNetworkRequest(SocialRequestsPath, RequestType.GET, null, cbs, OnSuccessRequest, OnFailedRequest);
        }

        void CreateSocialRequests(ServerApiCallbacks cbs, object data)
        {
            SendNetworkRequest(SocialRequestsPath, RequestType.POST, (string)data, cbs, OnSuccessRequest, OnFailedRequest);
        }

        void RemoveSocialRequests(ServerApiCallbacks cbs, object data)
        {
            SendNetworkRequest(SocialRequestsPath, RequestType.DELETE, (string)data, cbs, OnSuccessRequest, OnFailedRequest);
        }
    }
}
