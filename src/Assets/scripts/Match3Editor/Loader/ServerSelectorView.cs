/*
 * Lets the user pick a game and a server, then starts the editor load with that server. Setting
 * AllowedServers rebuilds the game list from games that have at least one allowed server and
 * restores the last choice; changing the game rebuilds the server list. The button applies the
 * chosen server and game to the scene's EditorGEManager and runs EditorLoader, and a completed
 * load stores the chosen positions in PlayerPrefs.
 */
using System.Collections.Generic;
using Match3Editor.ServerApi;
using UnityEngine;

namespace Assets.scripts.Match3Editor.Loader
{
    public class ServerSelectorView : MonoBehaviour
    {
        private const string LAST_CHOSEN_GAME_KEY = "lastChosenGame";
        private const string LAST_CHOSEN_SERVER_KEY = "lastChosenServer";

        [SerializeField] private UIPopupList gameList;
        [SerializeField] private UIPopupList serverPopupList;
        [SerializeField] private EditorLoader editorLoader;
        [SerializeField] private UIButton loadingBtn;

        /// <summary>
        /// Must be set through AllowedServers before a game change or button press, because both
        /// filters call Contains on it.
        /// </summary>
        private List<string> allowedServers;

        /// <summary>
        /// Maps popup labels to game values; UpdateGameList adds the labels in this map's
        /// enumeration order.
        /// </summary>
        private readonly Dictionary<string, ServerApiSettings.Game> gameMap = new Dictionary<string, ServerApiSettings.Game>
        {
            { "Tropical Forest", ServerApiSettings.Game.TROPICAL_FOREST },
            { "Jewel Bay", ServerApiSettings.Game.JEWEL_BAY },
            { "Pirate Cats", ServerApiSettings.Game.PIRATE_CATS },
            { "Local", ServerApiSettings.Game.LOCAL },
            { "Any", ServerApiSettings.Game.ANY }
        };

        /// <summary>
        /// Stores positions in the filtered lists, not names; -1 means nothing has been stored yet.
        /// </summary>
        private int LastChosenGame
        {
            get { return PlayerPrefs.GetInt(LAST_CHOSEN_GAME_KEY, -1); }
            set { PlayerPrefs.SetInt(LAST_CHOSEN_GAME_KEY, value); }
        }

        private int LastChosenServer
        {
            get { return PlayerPrefs.GetInt(LAST_CHOSEN_SERVER_KEY, -1); }
            set { PlayerPrefs.SetInt(LAST_CHOSEN_SERVER_KEY, value); }
        }

        public List<string> AllowedServers
        {
            get { return allowedServers; }
            set
            {
                allowedServers = value;
                // UpdateServerList reads gameList.value through gameMap, so it runs here only when
                // the popup holds a game name.
                if (gameList.value != null && gameMap.ContainsKey(gameList.value))
                {
                    UpdateServerList();
                }
                UpdateGameList();
            }
        }

        private void UpdateGameList()
        {
            gameList.Clear();

            foreach (string game in gameMap.Keys)
            {
                // ANY counts every allowed server, so it is listed whenever any game is.
                if (CountServersForGame(gameMap[game]) > 0)
                {
                    gameList.AddItem(game);
                }
            }
            
            int lastChosenGameIndex = LastChosenGame;
            // The stored index must fall inside the rebuilt list; otherwise no game is restored.
            if (lastChosenGameIndex >= 0 && lastChosenGameIndex < gameList.items.Count)
            {
                gameList.value = gameList.items[lastChosenGameIndex];
                
                int lastChosenServerIndex = LastChosenServer;
                
                // UpdateServerList fills items and itemData in step, so bounding by itemData's
                // count also bounds items.
                if (lastChosenServerIndex >= 0 && lastChosenServerIndex < serverPopupList.itemData.Count)
                {
                    serverPopupList.value = serverPopupList.items[lastChosenServerIndex];
                }
            }
        }

        /// <summary>
        /// Uses the same filter as UpdateServerList, so a listed game always has entries in the
        /// server popup.
        /// </summary>
        private int CountServersForGame(ServerApiSettings.Game game)
        {
            int count = 0;
                      
            for (int i = 0; i < ServerApiSettings.allServers.Count; i++)
            {
                // ANY matches every server; any other game matches only its own servers.
                if (game != ServerApiSettings.Game.ANY && ServerApiSettings.allServers[i].game != game)
                {
                    continue;
                }
                
                if (!allowedServers.Contains(ServerApiSettings.allServers[i].name))
                {
                    continue;
                }

                ++count;
            }

            return count;
        }

        private void Awake()
        {
            EventDelegate.Add(gameList.onChange, OnGameChanged);
        }

        private void OnGameChanged()
        {
            UpdateServerList();
        }

        private void UpdateServerList()
        {
            // Throws KeyNotFoundException if the popup holds a value that is not in gameMap.
            ServerApiSettings.Game game = gameMap[gameList.value];
            
            serverPopupList.items.Clear();
            serverPopupList.itemData.Clear();
            // Cleared so no stale server stays selected after the game changes.
            serverPopupList.value = string.Empty;
            
            for (int i = 0; i < ServerApiSettings.allServers.Count; i++)
            {
                if (game != ServerApiSettings.Game.ANY && ServerApiSettings.allServers[i].game != game)
                {
                    continue;
                }
                
                if (!allowedServers.Contains(ServerApiSettings.allServers[i].name))
                {
                    continue;
                }

                // The label is "name (url)"; itemData keeps the index into allServers, so if
                // allServers[3] is the first match, items[0] is its label and itemData[0] is 3.
                serverPopupList.items.Add(string.Format("{0} ({1})", ServerApiSettings.allServers[i].name, ServerApiSettings.allServers[i].url));
                serverPopupList.itemData.Add(i);
            }
        }

        public void OnBtnClick()
        {
            // If no server is selected, IndexOf returns -1 and nothing is loaded.
            int index = serverPopupList.items.IndexOf(serverPopupList.value);
            if (index < 0)
            {
                return;
            }
            // The button stays disabled until OnLoadingEvent receives a complete state.
            loadingBtn.isEnabled = false;
            int serverInfoIndex = (int) serverPopupList.itemData[index];

            EditorGEManager manager = FindObjectOfType<EditorGEManager>();
            manager.SetServerApiSettings(ServerApiSettings.allServers[serverInfoIndex]);
            // Both the server settings and the game reach the manager before RunLoading starts.
            manager.currentGame = gameMap[gameList.value];
            editorLoader.RunLoading(OnLoadingEvent);
        }

        private void OnLoadingEvent(AbstractGEManager.LoadingEventArgs.LoadingState loadingState)
        {
            // Only a completed load re-enables the button and stores the chosen positions.
            if (loadingState == AbstractGEManager.LoadingEventArgs.LoadingState.complete)
            {
                loadingBtn.isEnabled = true;
                LastChosenGame = gameList.items.IndexOf(gameList.value);
                LastChosenServer = serverPopupList.items.IndexOf(serverPopupList.value);
            }
        }
    }
}
