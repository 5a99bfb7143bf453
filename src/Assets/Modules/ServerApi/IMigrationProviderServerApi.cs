using System;
using Assets.modules.utils.Json;

namespace Assets.modules.ServerApi
{
    /// <summary>
    /// Database migrations published for this game version.
    /// </summary>
    public interface IMigrationProviderServerApi : IServerApi
    {
        /// <summary>
        /// Answers a JSON array of {database, commands[], createdAt, requiredIngameVersion} newer
        /// than lastMigrationTime.
        /// </summary>
        void GetAvailableMigrations(string databaseName, int lastMigrationTime, int currentInGameVersion,
            Action<JSONNode> successCallback, Action<ServerApiError> failCallback);
    }
}
