/*
 * Builds an editor API path for a level or one of its in-game adaptations, then sends it with the
 * login and password from settings through the shared network request manager. A Receiver passes
 * the result to the callback: the answer text with a null error on success, or null text with a
 * ServerStorageError holding the request error's text on failure.
 */
using System;
using System.Collections.Generic;

namespace ServerStorage
{
	/// <summary>
	/// Reads levels and their adaptations with in-game data from the editor API of the chosen
	/// server; the callback gets the answer text, or an error with its text.
	/// </summary>
	[Serializable]
	public class ServerStorageApi
	{
		public Match3Editor.ServerApi.ServerApiSettings settings;

		public void LoadLvl(int seasonId, int episodeId, int lvlId, Action<string, IServerError> cb)
		{
			Load(string.Format("/season/{0}/episode/{1}/level/{2}", seasonId, episodeId, lvlId), cb);
		}

		public void LoadLvl(int seasonId, int episodeId, int lvlId, int inGameModelSelectorId, Action<string, IServerError> cb)
		{
			Load(string.Format("/season/{0}/episode/{1}/level/{2}/level-adaptation/{3}", seasonId, episodeId, lvlId, inGameModelSelectorId), cb);
		}

		private void Load(string path, Action<string, IServerError> cb)
		{
			// With season 1, episode 2 and level 3 the url becomes settings.url followed by
			// /editor-api/season/1/episode/2/level/3?withIngameData=1.
			var url = settings.url + "/editor-api" + path + "?withIngameData=1";
			var parameters = new Dictionary<string, string>();
			parameters.Add("_method", "get");
			parameters.Add("login", settings.login);
			parameters.Add("password", settings.password);
			NetworkRequestManager.getInstance().getNetworkRequestInstance().send(url, parameters, new Receiver(cb));
		}

		private class Receiver : NetworkRequest.NetworkRequestResiver
		{
			private readonly Action<string, IServerError> cb;

			public Receiver(Action<string, IServerError> cb)
			{
				this.cb = cb;
			}

			public void onSuccessRequest(NetworkRequest request, string answer)
			{
				cb(answer, null);
			}

			public void onFailureRequest(NetworkRequest request, NetworkRequest.NetworkRequestError error)
			{
				cb(null, new ServerStorageError(error.ToString()));
			}
		}

		private class ServerStorageError : IServerError
		{
			public ServerStorageError(string msg)
			{
				Msg = msg;
			}

			public string Msg { get; private set; }
		}
	}
}
