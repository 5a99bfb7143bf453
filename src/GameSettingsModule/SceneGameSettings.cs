/*
 * A lazily created singleton that maps GameScenes values to scene names in both directions and
 * counts how many times each scene has been opened.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace GameSettingsModule {
	public class SceneGameSettings {
		private static SceneGameSettings instance;

		protected Dictionary<GameScenes, string> _scenes;
		public Dictionary<GameScenes, int> SceneLaunchCounter = new Dictionary<GameScenes, int>();

		private SceneGameSettings() {
			this._scenes = new Dictionary<GameScenes, string> {
				{ GameScenes.Preloader, "pc_preloader" },
				{ GameScenes.InGame, "pc_inGame 1" },
				{ GameScenes.Lobby, "pc_levelSelectorMobile" },
				{ GameScenes.Downloading, "downloading" },
				{ GameScenes.Cafe, "pc_Cafe" }
			};
		}

		public static SceneGameSettings Instance {
			get {
				if (instance == null) {
					instance = new SceneGameSettings();
				}
				return instance;
			}
		}

		/// <summary>
		/// Returns null for an enum value that has no scene name.
		/// </summary>
		public string this[GameScenes scene] {
			get {
				if (this._scenes.ContainsKey(scene)) {
					return this._scenes[scene];
				}
				return null;
			}
		}

		/// <summary>
		/// A linear reverse lookup. An unknown scene name returns Preloader, so any unlisted scene
		/// is treated as the preloader.
		/// </summary>
		public GameScenes this[string sceneName] {
			get {
				foreach (KeyValuePair<GameScenes, string> pair in this._scenes) {
					if (pair.Value == sceneName) {
						return pair.Key;
					}
				}
				return GameScenes.Preloader;
			}
		}

		public GameScenes CurrentScene {
			get {
				return Instance[CurrentSceneName];
			}
		}

		public string CurrentSceneName {
			get {
				return SceneManager.GetActiveScene().name;
			}
		}

		/// <summary>
		/// Names that are not recognized are counted under Preloader. The first opening of a scene
		/// adds an entry with a count of 1.
		/// </summary>
		public void CountSceneOpening(string sceneName) {
			GameScenes scene = this[sceneName];
			if (this.SceneLaunchCounter.ContainsKey(scene)) {
				this.SceneLaunchCounter[scene] = this.SceneLaunchCounter[scene] + 1;
			} else {
				this.SceneLaunchCounter.Add(scene, 1);
			}
		}

		/// <summary>
		/// Returns 0 for a scene that has never been counted.
		/// </summary>
		public int GetNumberOfSceneLaunches(GameScenes scene) {
			return this.SceneLaunchCounter.ContainsKey(scene) ? this.SceneLaunchCounter[scene] : 0;
		}
	}
}
