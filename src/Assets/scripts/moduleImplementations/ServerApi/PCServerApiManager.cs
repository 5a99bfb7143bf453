/*
 * Builds the set of server API clients for a device and registers each one with the base manager.
 * An authorization client is created first because eight of the clients below take it as a
 * constructor argument. The update-file client gets only the main URL, and the migration client
 * gets only the migration URL. When DebugModel.UseDebugServer is set, both URLs are swapped for
 * development hosts before any client is built. The parameterless constructor registers nothing.
 */
using Assets.modules.ServerApi;
using Assets.scripts.moduleImplementations.ServerApi;
using Assets.scripts.moduleImplementations.ServerApi.ServerApiProviders;
using Assets.scripts.JewelBay.inGame;
using Bonuses;
using UniversalAnalytics;

namespace Assets.scripts.moduleImplementations.ServerApi
{
	public class PCServerApiManager : BaseServerApiManager
	{
		/// <summary>
		/// Passed only to the authorization client. The unit is whatever that client expects.
		/// </summary>
		const float PING_PERIOD = 30f;

		/// <summary>
		/// Registers no APIs, so a manager built this way has no clients.
		/// </summary>
		public PCServerApiManager ()
		{
		}

		public PCServerApiManager (string deviceId)
		{
			//Plush Crush
			string url = "https://app.game-backend.example";
			string migrationUrl = "https://app.game-backend.example:5171";
			// The flag must be checked before any client is constructed, because each client
			// receives its URL once, at construction.
			if (DebugModel.UseDebugServer) 
			{
				url = "http://dev.game-backend.example";
				migrationUrl = "http://dev.game-backend.example:5161";
			}
			//Plush Crush

			//Server API
			string installReferrer = ReferrerAccessor.GetInstallReferrer();
			// Must be created before the clients below that take it in their constructors.
			CommonAuthorizationServerApi authorizationServerApi = 
				new CommonAuthorizationServerApi (deviceId, PING_PERIOD, url, installReferrer);
			RegistrateServerApi (authorizationServerApi);
			
			CommonUserDataSyncServerApi dataSyncRequestSyncServerApi =
				new CommonUserDataSyncServerApi (authorizationServerApi, url);
			RegistrateServerApi (dataSyncRequestSyncServerApi);
			
			CommonSocialRequestModelProviderServerApi socialServerApi =
				new CommonSocialRequestModelProviderServerApi (authorizationServerApi, url);
			RegistrateServerApi (socialServerApi);
			
			CommonPlayerProgressProviderServerApi playerProgressProviderServerApi =
				new CommonPlayerProgressProviderServerApi (authorizationServerApi, url);
			RegistrateServerApi (playerProgressProviderServerApi);
			
			CommonUpdateFileApi commonUpdateFilesServerApi =
				new CommonUpdateFileApi (url);
			RegistrateServerApi (commonUpdateFilesServerApi);

			// Migration is the only API pointed at migrationUrl.
			CommonMigrationProviderServerApi commonMigrationProviderServerApi =
				new CommonMigrationProviderServerApi (migrationUrl);
			RegistrateServerApi (commonMigrationProviderServerApi);
			
			CommonKarmaConstantsServerApi karmaConstApi = 
				new CommonKarmaConstantsServerApi (authorizationServerApi, url);
			RegistrateServerApi (karmaConstApi);

			CommonFocusGroupsServerApi fgServerApi = 
				new CommonFocusGroupsServerApi (authorizationServerApi, url);
			RegistrateServerApi (fgServerApi);

			InGameFocusGroupUpdatingServerApi inGameFGServerApi = 
				new InGameFocusGroupUpdatingServerApi (authorizationServerApi, url);
			RegistrateServerApi (inGameFGServerApi);
			//Server API

			//Sync
			UserDataSync.ModificationsSyncServerApi modifications = new UserDataSync.ModificationsSyncServerApi(authorizationServerApi, url);
			RegistrateServerApi(modifications);
			//Sync

			//UserInteraction
			UserInteractionServerApi userInteraction = new UserInteractionServerApi(authorizationServerApi, url);
			RegistrateServerApi(userInteraction);

		}


	}
}
