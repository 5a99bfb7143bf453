/*
 * Maps two quest scenes onto game scene ids, loads them through the shared SceneLoaderManager and
 * remembers the last quest scene entered. The constructor subscribes OnSceneLoadStarted to the
 * loader's SceneLoadStart event. As a result, every load started anywhere, not only through
 * LoadScene, updates LobbyToLobbyPasser.fromQuestScene and the persisted LastQuestScene. LoadScene
 * hands the work to a coroutine on the immortal CoroutineRunner. That coroutine waits out any load
 * in progress and skips the request when the target is already the active scene.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using GameSettingsModule;
using SceneLoader;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Lobby
{
    public class QuestSceneManager
    {
        public enum QuestScene
        {
            mainLobby, cafe
        }

        public const string LAST_QUEST_SCENE_KEY = "lastQuestScene";

        public LobbyToLobbyPasser LobbyToLobbyPasser { get; private set; }

        public bool CurrentSceneIsQuestScene { get { return questSceneToGameScene.ContainsValue(CurrentScene); } }
        public GameSettingsModule.GameScenes CurrentScene { get { return SceneGameSettings.Instance[SceneManager.GetActiveScene().name]; } }
        /// <summary>
        /// Only these keys count as quest scenes. IsThisCurrentScene and WaitThenLoad index this
        /// map directly, so a new QuestScene value needs an entry in the static constructor, or
        /// those calls throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<QuestSceneManager.QuestScene, GameSettingsModule.GameScenes> questSceneToGameScene;

        private SceneLoaderManager SceneLoaderManager { get { return (SceneLoaderManager)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(SceneLoaderManager)); } }
        /// <summary>
        /// Stored in PlayerPrefs as the enum's int value. With no saved key, GetInt returns -1 and
        /// mainLobby is used; a saved 1 reads back as cafe.
        /// </summary>
        private QuestSceneManager.QuestScene LastQuestScene
        {
            get
            {
                int scene = PlayerPrefs.GetInt(LAST_QUEST_SCENE_KEY, -1);
                if (scene == -1)
                    return QuestScene.mainLobby;
                else
                    return (QuestScene)scene;

            }
            set
            {
                PlayerPrefs.SetInt(LAST_QUEST_SCENE_KEY, (int)value);
            }
        }

        public QuestSceneManager()
        {
            LobbyToLobbyPasser = new LobbyToLobbyPasser();
            SceneLoaderManager.SceneLoadStart += OnSceneLoadStarted;
        }

        public bool IsThisCurrentScene(QuestScene scene)
        {
            return questSceneToGameScene[scene] == CurrentScene;
        }

        public bool IsQuestScene(string sceneName)
        {
            return questSceneToGameScene.ContainsValue(SceneGameSettings.Instance[sceneName]);
        }

        public void LoadScene(QuestScene scene)
        {
            CoroutineRunner.ImmortalInstance.StartCoroutine( WaitThenLoad(scene));
        }

        public void LoadLastQuestScene()
        {
            LoadScene(LastQuestScene);
        }

        private void OnSceneLoadStarted(string loadingSceneName)
        {
            // This runs before the load, while the active scene is still the one being left, so it
            // records where the player comes from.
            LobbyToLobbyPasser.fromQuestScene = CurrentSceneIsQuestScene;
            var selectedScene = SceneGameSettings.Instance[loadingSceneName];
            // Only a quest-scene target overwrites the stored value; loading any other scene
            // leaves the last quest scene as it was.
            foreach (var value in questSceneToGameScene)
            {
                if (value.Value == selectedScene)
                {
                    LastQuestScene = value.Key;
                    break;
                }
            }
        }

        private IEnumerator WaitThenLoad(QuestScene scene)
        {
            // Waiting here avoids loadScene's rejection of a request made while another load is
            // running.
            while (SceneLoaderManager.IsLoading)
            {
                yield return null;
            }
            // If the requested scene is already active, nothing is loaded.
            if (IsThisCurrentScene(scene))
                yield break;

            SceneLoaderManager.loadScene(SceneGameSettings.Instance[questSceneToGameScene[scene]], false);
        }

        static QuestSceneManager()
        {
            questSceneToGameScene = new Dictionary<QuestScene, GameScenes>
            {
                {QuestScene.mainLobby, GameScenes.Lobby},
                {QuestScene.cafe, GameScenes.Cafe}
            };
        }
    }
}
