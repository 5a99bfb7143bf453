using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3Editor.ServerApi
{
	/// <summary>
	/// One server the level editor can work with: its name (as the editor admin lists the servers a
	/// login may use), address and game. The login and password are the ones last entered in the
	/// editor's login form. A LOCAL server has no address: models are read from the local
	/// databases. Mobile hosts also serve the migrations of the mobile game.
	/// </summary>
	[Serializable]
	public class ServerApiSettings
	{
		public enum Game
		{
			ANY,
			TROPICAL_FOREST,
			JEWEL_BAY,
			PIRATE_CATS,
			LOCAL
		}

		private const string LOGIN_PREFS_KEY = "EditorUsername";
		private const string PASSWORD_PREFS_KEY = "EditorPassword";

		public static readonly List<ServerApiSettings> allServers = new List<ServerApiSettings>
		{
			new ServerApiSettings("local", string.Empty, Game.LOCAL, false),
			new ServerApiSettings("mobile dev", "http://dev.game-backend.example:5161", Game.TROPICAL_FOREST, true),
			new ServerApiSettings("mobile release", "http://app.game-backend.example:5171", Game.TROPICAL_FOREST, true),
		};

		public string name;
		public string url;
		public Game game;
		private bool mobileHost;

		/// <summary>
		/// Set by the editor loader for the export scene, which saves complete model sets.
		/// </summary>
		public bool loadFullModels;

		public ServerApiSettings(string name, string url, Game game, bool mobileHost)
		{
			this.name = name;
			this.url = url;
			this.game = game;
			this.mobileHost = mobileHost;
		}

		public string login
		{
			get { return PlayerPrefs.GetString(LOGIN_PREFS_KEY); }
		}

		public string password
		{
			get { return PlayerPrefs.GetString(PASSWORD_PREFS_KEY); }
		}

		public bool IsLocalStorage()
		{
			return game == Game.LOCAL;
		}

		public bool IsMobileHost()
		{
			return mobileHost;
		}

		public bool IsPirateCats()
		{
			return game == Game.PIRATE_CATS;
		}

		/// <summary>
		/// True when host is the address of a known mobile host.
		/// </summary>
		public static bool ValidateMobileHost(string host)
		{
			for (int i = 0; i < allServers.Count; i++)
			{
				if (allServers[i].mobileHost && string.Equals(allServers[i].url, host))
					return true;
			}
			return false;
		}
	}
}
