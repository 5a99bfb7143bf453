/*
 * Asks the server which migrations of one database are available, sending the time of the last
 * applied migration and the game's version in a JSON object. The answer and any error go to the
 * caller's callbacks through the base class handlers.
 */
using System;
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;

namespace Assets.scripts.moduleImplementations.ServerApi.ServerApiProviders
{
    /// <summary>
    /// Reads the mobile migrations that the level editor publishes on the same server. No session is
    /// needed.
    /// </summary>
    public class CommonMigrationProviderServerApi : BaseServerApi, IMigrationProviderServerApi
    {
        public CommonMigrationProviderServerApi(string hostUrl)
            : base(hostUrl)
        {
        }

        public void GetAvailableMigrations(string databaseName, int lastMigrationTime, int currentInGameVersion,
            Action<JSONNode> successCallback, Action<ServerApiError> failCallback)
        {
            JSONClass content = new JSONClass();
            content["database"] = databaseName;
            // Both values go in as JSON numbers through AsInt, so the request reads like
            // {"database":"d","lastMigration":120,"requiredIngameVersion":7}.
            content["lastMigration"].AsInt = lastMigrationTime;
            content["requiredIngameVersion"].AsInt = currentInGameVersion;

            SendNetworkRequest("/mobile-migration", RequestType.GET, content.ToString(),
                new ServerApiCallbacks(successCallback, failCallback),
                OnSuccessRequest, OnFailedRequest);
        }
    }
}
