/*
 * A client for the level editor's server covering seasons, episodes, levels and in-game selectors,
 * which sit under a level as "level-adaptation". It also handles bulk model loading, cloning
 * levels to another host and mobile migration records. Every method follows the same steps: it
 * takes a fresh request from NetworkRequestManager, builds the URL from settings.url and the
 * nested ids, fills a parameter dictionary and sends it. Nothing is returned, and results reach cb
 * as an answer string plus an IServerError. Create calls post to a collection URL, Save calls put
 * to an item URL, and Delete and Load calls send no data.
 */
using Assets.modules.utils.Json;
using UnityEngine;

namespace Match3Editor.ServerApi{
	/// <summary>
	/// Each call builds a URL under the editor-api path, wraps the callback in a ServerResponce, and
	/// sends the HTTP verb as the "_method" parameter, with the login and password beside it.
	/// </summary>
	public class BaseServerApi : IServerAPI{
		/// <summary>
		/// Supplies the base url, login, password and host checks; it is read on every call and
		/// must be assigned before any method runs.
		/// </summary>
		public ServerApiSettings settings;
		private NetworkRequestManager _networkRequestManager;

	    /// <summary>
	    /// Fetches the NetworkRequestManager instance on first use and caches it, so the manager
	    /// does not have to exist when this object is built.
	    /// </summary>
	    private NetworkRequestManager networkRequestManager {
	      get {
	        if (_networkRequestManager == null) {
	          _networkRequestManager = NetworkRequestManager.getInstance();
	        }
	        return _networkRequestManager;
	      }
	    }

		/// <summary>
		/// Inserted between settings.url and each resource path; with url "X", CreateSeason targets
		/// "X/editor-api/season".
		/// </summary>
		private const string UrlPath = "/editor-api";

		/// <summary>
		/// Both host flags forward to settings on every read and are not cached.
		/// </summary>
		public bool IsMobileHost { get { return settings.IsMobileHost(); } }

		public bool IsPirateCatsLikeHost { get { return settings.IsPirateCats();  } }

		#region IServerAPI implementation
		/// <summary>
		/// Posts a new episode into a season's collection; seasonId 3 gives
		/// "/editor-api/season/3/episode".
		/// </summary>
		public void CreateEpisode (string serializedEpisode, int seasonId, System.Action<string, IServerError> cb) {
			var request = networkRequestManager.getNetworkRequestInstance();
			var url = settings.url + UrlPath + string.Format("/season/{0}/episode", seasonId);

			var serverResponce = new ServerResponce(cb);			
			
			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "post");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			parameters.Add ("data", serializedEpisode);
			request.send (url, parameters, serverResponce);
		}

		/// <summary>
		/// The level collection is nested two deep; seasonId 3 and episodeId 7 give
		/// "/editor-api/season/3/episode/7/level".
		/// </summary>
		public void CreateLvl(string serializedLvl, int seasonId, int episodeId, System.Action<string, IServerError> cb){
			var request = networkRequestManager.getNetworkRequestInstance();
			var url = settings.url + UrlPath + string.Format("/season/{0}/episode/{1}/level", seasonId, episodeId);

			var serverResponce = new ServerResponce(cb);			

			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "post");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			parameters.Add ("data", serializedLvl);
			request.send (url, parameters, serverResponce);
		}

		public void CreateSeason(string serializedSeason, System.Action<string, IServerError> cb){
			var request = networkRequestManager.getNetworkRequestInstance();
			var url = settings.url + UrlPath + "/season";

			var serverResponce = new ServerResponce(cb);			

			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "post");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			parameters.Add ("data", serializedSeason);
			request.send (url, parameters, serverResponce);
		}

		/// <summary>
		/// Selectors are created under a specific level, so all three parent ids are needed to
		/// build the path.
		/// </summary>
		public void CreateInGameSelector(string serializedSelector, int seasonId, int episodeId, int lvlId, System.Action<string, IServerError> cb) {
			var request = networkRequestManager.getNetworkRequestInstance();
			var url = settings.url + UrlPath + string.Format("/season/{0}/episode/{1}/level/{2}/level-adaptation", seasonId, episodeId, lvlId);

			var serverResponce = new ServerResponce(cb);
			
			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add("_method", "post");
			parameters.Add("login", settings.login);
			parameters.Add("password", settings.password);
			parameters.Add("data", serializedSelector);
			request.send(url, parameters, serverResponce);
		}

		/// <summary>
		/// Delete calls carry no data parameter, because the URL alone identifies the resource.
		/// </summary>
		public void DeleteEpisode(int seasonId, int episodeId, System.Action<string, IServerError> cb){
			var request = networkRequestManager.getNetworkRequestInstance();
			var url = settings.url + UrlPath + string.Format("/season/{0}/episode/{1}", seasonId, episodeId);

			var serverResponce = new ServerResponce(cb);			

			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "delete");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			request.send (url, parameters, serverResponce);
		}

		public void DeleteLvl(int seasonId, int episodeId, int lvlId, System.Action<string, IServerError> cb){
			var request = networkRequestManager.getNetworkRequestInstance();
			var url = settings.url + UrlPath + string.Format("/season/{0}/episode/{1}/level/{2}", seasonId, episodeId, lvlId);

			var serverResponce = new ServerResponce(cb);			

			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "delete");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			request.send (url, parameters, serverResponce);
		}

		public void DeleteSeason(int seasonId, System.Action<string, IServerError> cb){
			var request = networkRequestManager.getNetworkRequestInstance();
			var url = settings.url + UrlPath + string.Format("/season/{0}", seasonId);

			var serverResponce = new ServerResponce(cb);			

			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "delete");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			request.send (url, parameters, serverResponce);
		}

		/// <summary>
		/// Removes one selector by its full four-id path, the same path SaveSelector uses.
		/// </summary>
		public void DeleteInGameSelector(int seasonId, int episodeId, int lvlId, int selectorId, System.Action<string, IServerError> cb){
			var request = networkRequestManager.getNetworkRequestInstance();
			var url = settings.url + UrlPath + string.Format("/season/{0}/episode/{1}/level/{2}/level-adaptation/{3}", seasonId, episodeId, lvlId, selectorId);

			var serverResponce = new ServerResponce(cb);			

			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "delete");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			request.send (url, parameters, serverResponce);
		}

		/// <summary>
		/// A single GET for the whole model set; AllGEModels_Server_StorageDriver forwards its
		/// answer unchanged.
		/// </summary>
		public void LoadAllModels(System.Action<string, IServerError> cb){
			var request = networkRequestManager.getNetworkRequestInstance();
			var url = settings.url + UrlPath + "/models";

			var serverResponce = new ServerResponce(cb);			

			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "get");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			request.send (url, parameters, serverResponce);
		}

		/// <summary>
		/// The withIngameData=1 flag is written into the URL's query string, while the other values
		/// travel in the parameter dictionary; InGameModel_Server_StorageDriver uses this overload
		/// for a LvlModel.
		/// </summary>
		public void LoadLvl(int seasonId, int episodeId, int lvlId, System.Action<string, IServerError> cb){
			var request = networkRequestManager.getNetworkRequestInstance();
			var url = settings.url + UrlPath + string.Format("/season/{0}/episode/{1}/level/{2}?withIngameData=1", seasonId, episodeId, lvlId);

			var serverResponce = new ServerResponce(cb);			

			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "get");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			request.send (url, parameters, serverResponce);
		}

		/// <summary>
		/// Same as the three-id overload but targets one selector of the level; used for an
		/// InGameSelectorModel.
		/// </summary>
		public void LoadLvl(int seasonId, int episodeId, int lvlId, int inGameModelSelectorId, System.Action<string, IServerError> cb){
			var request = networkRequestManager.getNetworkRequestInstance();
			var url = settings.url + UrlPath +
					  string.Format(
						"/season/{0}/episode/{1}/level/{2}/level-adaptation/{3}?withIngameData=1", 
						seasonId, episodeId, lvlId, inGameModelSelectorId);

			var serverResponce = new ServerResponce(cb);			

			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "get");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			request.send (url, parameters, serverResponce);
		}

		/// <summary>
		/// Save calls put the full serialized model to the existing item's URL, whereas Create
		/// calls post to the parent collection.
		/// </summary>
		public void SaveEpisode (string serializedEpisode, int seasonId, int episodeId,  System.Action<string, IServerError> cb){
			var request = networkRequestManager.getNetworkRequestInstance();
			var url = settings.url + UrlPath + string.Format("/season/{0}/episode/{1}", seasonId, episodeId);
			
			var serverResponce = new ServerResponce(cb);			

			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "put");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			parameters.Add ("data", serializedEpisode);
			request.send (url, parameters, serverResponce);
		}

		public void SaveLvl(string serializedLvl, int seasonId, int episodeId, int lvlId, System.Action<string, IServerError> cb){
			var request = networkRequestManager.getNetworkRequestInstance();
			var url = settings.url + UrlPath + string.Format("/season/{0}/episode/{1}/level/{2}", seasonId, episodeId, lvlId);

			var serverResponce = new ServerResponce(cb);			

			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "put");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			parameters.Add ("data", serializedLvl);
			request.send (url, parameters, serverResponce);
		}
		 
		/// <summary>
		/// The string passed as serializedLvl is sent as the data of the selector at the four-id
		/// level-adaptation path.
		/// </summary>
		public void SaveSelector(string serializedLvl, int seasonId, int episodeId, int lvlId, int selectorId, System.Action<string, IServerError> cb) {
			var request = networkRequestManager.getNetworkRequestInstance();
			var url = settings.url + UrlPath + string.Format("/season/{0}/episode/{1}/level/{2}/level-adaptation/{3}", seasonId, episodeId, lvlId, selectorId);

			var serverResponce = new ServerResponce(cb);			

			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "put");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			parameters.Add ("data", serializedLvl);
			request.send (url, parameters, serverResponce);
		}

		public void SaveSeason(string serializedSeason, int seasonId, System.Action<string, IServerError> cb){
			var request = networkRequestManager.getNetworkRequestInstance();
			var url = settings.url + UrlPath + string.Format("/season/{0}", seasonId);

			var serverResponce = new ServerResponce(cb);			

			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "put");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			parameters.Add ("data", serializedSeason);
			request.send (url, parameters, serverResponce);	
		}

		/// <summary>
		/// Builds a JSON object with "server" set to dstHost and "levels" set to an array of the
		/// names in order, then puts it to "/editor-api/level/load"; names "a" and "b" give a
		/// two-string array, and an empty lvlNames sends an empty array.
		/// </summary>
		public void CloneModels(string dstHost, System.Collections.Generic.IEnumerable<string> lvlNames, System.Action<string, IServerError> cb){
			JSONClass migrationModel = new JSONClass();
			
			//destination server address
			migrationModel["server"] = dstHost;
			
			//source models 
			migrationModel["levels"] = new JSONArray();
			foreach (var levName in lvlNames) {
				// The -1 index adds each name as a new array element instead of overwriting one.
				migrationModel["levels"][-1] = levName;
			}

			var request = networkRequestManager.getNetworkRequestInstance();
			var url = settings.url + UrlPath + "/level/load";

			var serverResponce = new ServerResponce(cb);			
			
			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "put");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			parameters.Add("data", migrationModel.ToString());
			request.send (url, parameters, serverResponce);		
		}

		/// <summary>
		/// Sends the given JSON unchanged as data.
		/// </summary>
		public void SaveMigration(JSONNode migrationJson, System.Action<string, IServerError> cb) {
			var migrationModel = migrationJson;

			var request = networkRequestManager.getNetworkRequestInstance();
			// The "/editor-api" prefix is written out here rather than taken from UrlPath, so
			// changing UrlPath leaves this endpoint where it is.
			var url = settings.url + "/editor-api/mobile-migration";

			var serverResponce = new ServerResponce(cb);

			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "post");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			parameters.Add("data", migrationModel.ToString());
			request.send (url, parameters, serverResponce);			
		}
		
		/// <summary>
		/// The GET still carries a JSON data parameter; ("main", 5) gives
		/// {"database":"main","requiredIngameVersion":5}, with the version stored as a number
		/// through AsInt.
		/// </summary>
		public void GetLastMigrationTime(string databaseName, int currentInGameVersion, System.Action<string, IServerError> cb) {
			var migrationJson = new JSONClass();
			migrationJson["database"] = databaseName;
			migrationJson["requiredIngameVersion"].AsInt = currentInGameVersion;

			var request = networkRequestManager.getNetworkRequestInstance();
			// This path also writes "/editor-api" out directly instead of using UrlPath.
			var url = settings.url + "/editor-api/mobile-migration/last-timestamp";

			var serverResponce = new ServerResponce(cb);

			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add ("_method", "get");
			parameters.Add ("login", settings.login);
			parameters.Add ("password", settings.password);
			parameters.Add("data", migrationJson.ToString());
			request.send (url, parameters, serverResponce);
		}

		#endregion
	}
}
