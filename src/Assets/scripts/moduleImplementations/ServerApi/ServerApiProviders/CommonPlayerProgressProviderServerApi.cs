/*
 * Builds a JSON request holding other players' ids and, for the top, a level name and a row limit,
 * then passes the serialized text to WaitAndRun with the callbacks. The private overloads of the
 * same names are the later steps that WaitAndRun calls with that text as data. They cast it back
 * to string and send a GET to the progress or the top path. Results and errors reach the caller
 * through the base class handlers.
 */
using System;
using System.Collections.Generic;
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;
using SocialClientModule;

namespace Assets.scripts.moduleImplementations.ServerApi.ServerApiProviders
{
    /// <summary>
    /// Progress of other players, asked by their social network ids. Each call waits for an opened
    /// session.
    /// </summary>
    public class CommonPlayerProgressProviderServerApi : CommonAuthorizedServerApi, IPlayerProgressProviderServerApi
    {
        public CommonPlayerProgressProviderServerApi(IAuthorizationServerApi authServerApi, string hostUrl)
            : base(authServerApi, hostUrl)
        {
        }

        public void LoadPlayerProgress(List<string> ids, Action<JSONNode> success, Action<ServerApiError> fail)
        {
            JSONClass content = new JSONClass();
            // The foreach in IdsToJson throws on a null list; an empty list sends "uids":[].
            content["uids"] = IdsToJson(ids);
            WaitAndRun(LoadPlayerProgress, new ServerApiCallbacks(success, fail), content.ToString());
        }

        public void LoadPlayerTopOnLevel(List<string> ids, string levelName, int limit, Action<JSONNode> success, Action<ServerApiError> fail)
        {
            JSONClass content = new JSONClass();
            content["uids"] = IdsToJson(ids);
            content["level"] = levelName;
            content["limit"].AsInt = limit;
            WaitAndRun(LoadPlayerTopOnLevel, new ServerApiCallbacks(success, fail), content.ToString());
        }

        /// <summary>
        /// Each id becomes a JSON string, kept in list order, with duplicates kept.
        /// </summary>
        static JSONArray IdsToJson(List<string> ids)
        {
            JSONArray result = new JSONArray();
            foreach (string id in ids)
            {
                result.Add(id);
            }
            return result;
        }

        void LoadPlayerProgress(ServerApiCallbacks cbs, object data)
        {
            SendNetworkRequest("/mobile/players/progress", RequestType.GET, (string)data, cbs, OnSuccessRequest, OnFailedRequest);
        }

        void LoadPlayerTopOnLevel(ServerApiCallbacks cbs, object data)
        {
            SendNetworkRequest("/mobile/players/top", RequestType.GET, (string)data, cbs, OnSuccessRequest, OnFailedRequest);
        }
    }
}
