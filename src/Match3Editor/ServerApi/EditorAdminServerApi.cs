/*
 * Posts a login and password to the editor login endpoint and passes the allowed server names it
 * returns to a caller's callback. The shared request manager is fetched lazily on first use, and
 * the reply is handled asynchronously. A network error, or a reply that is not a JSON array,
 * reports false with a null list.
 */
using Assets.modules.utils.Json;
using System;
using System.Collections.Generic;

namespace Match3Editor.ServerApi
{
    public class EditorAdminServerApi
    {
        const string URL = "https://editor-admin.example";
        NetworkRequestManager _networkRequestManager;

        public EditorAdminServerApi()
        {
        }

        /// <summary>
        /// Caches the shared manager in the field on first access, so later calls reuse it.
        /// </summary>
        NetworkRequestManager networkRequestManager
        {
            get
            {
                if (this._networkRequestManager == null)
                {
                    this._networkRequestManager = NetworkRequestManager.getInstance();
                }

                return this._networkRequestManager;
            }
        }

        public void GetAllowedServerList(string login, string password, Action<bool, List<string>> cb)
        {
            string url = String.Format("{0}/editor/login", URL);
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // Null credentials are sent as empty strings rather than omitted.
            parameters.Add("login", login ?? string.Empty);
            parameters.Add("password", password ?? string.Empty);

            networkRequestManager
                .getNetworkRequestInstance()
                .send(url, parameters, new ServerResponce((string result, IServerError error) =>
                {
                    OnServerListLoaded(result, error, cb);
                }));
        }

        private void OnServerListLoaded(string result, IServerError error, Action<bool, List<string>> cb)
        {
            if (error != null)
            {
                cb(false, null);
                return;
            }
            // A reply that parses to anything other than an array fails the cast and is treated as
            // a failure.
            JSONArray jarray = JSON.Parse(result) as JSONArray;
            if (jarray == null)
            {
                cb(false, null);
                return;
            }

            List<string> servers = new List<string>();
                
            // An empty array still reports success, with an empty list.
            foreach (JSONNode node in jarray.Childs)
            {
                servers.Add(node.Value);
            }

            cb(true, servers);
        }
    }
}
