/*
 * Drives an automated bot run through a sequence of levels, recording each finished or broken pass
 * and then loading the next level or ending the run. Errors and exceptions logged anywhere in the
 * scene reach the Unity log callback. They are recorded as a broken pass with the message and
 * stack trace, and the bot is then forced onward. SetLevelPassInfo must run before LoadNextLevel,
 * as the win and lose scenarios do, so the pass is stored in the shared bot state and appended to
 * the CSV before the level is unloaded. When no level remains, all passes are written as JSON and
 * the scene returns to the editor or the lobby.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using Assets.modules.utils.Json;
using Assets.Scripts.inGame;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.lobby.lvlSelector;
using Assets.Modules.utils.singletone;
using Assets.Modules.PopupManager;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.inGame.scenarios.BotScenarios {
    public class BotFinishSceneario : MonoBehaviour {
        /// <summary>
        /// Resolved on every access rather than cached; the cast gives null if the registered
        /// component is not a ShuffleInGameCycleController.
        /// </summary>
        private AbstractInGameCycleController inGameCycleController
        {
            get
            {
                return SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)) as ShuffleInGameCycleController;
            }
        }

        /// <summary>
        /// Singleton holding the bot state (players, passes, current and target level) that this
        /// component reads and writes.
        /// </summary>
        private LobbyToInGamePasser passer;

        [SerializeField] private string inGameScene = "jb_inGame";
        [SerializeField] private string lobbyScene = "jb_lobby";
        [SerializeField] private string editorScene = "mapEditor";
        /// <summary>
        /// When set, any logged error or exception ends the current level and forces the next one.
        /// </summary>
        [SerializeField] private bool isLoadNextLevelOnException = true;

        /// <summary>
        /// Builds the in-game model of the next level; it is null if the manager's model is not an
        /// EditorJBGEModelManager, and then LoadNextLevel loads no scene when a next level exists.
        /// </summary>
        private EditorJBGEModelManager modelManager;

        void Awake() {
            passer = LobbyToInGamePasser.getInstance();
            modelManager = ((AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager))).getModelManager() as EditorJBGEModelManager;
            // Removed again in OnDestroy, so a destroyed instance does not keep receiving log
            // messages.
            Application.logMessageReceived += OnLog;
        }

        void OnDestroy()
        {
            Application.logMessageReceived -= OnLog;
        }

        void OnGUI()
        {
            // Debug buttons: the thrown exception and the logged error both arrive in OnLog,
            // exercising the record-and-skip path.
            if(GUI.Button(new Rect(5, 50, 150, 40), "throw exception"))
            {
                throw new Exception("break");
            }

            if(GUI.Button(new Rect(5, 100, 150, 40), "throw error"))
            {
                Debug.LogError("break");
            }

            // Nothing is drawn until the bot state has a current player.
            if(passer.BotState.CurrentPlayer != null)
            {
                GUI.contentColor = Color.blue;
                // The index is shown 1-based, so index 0 reads as player #1.
                GUI.Label(new Rect(5, 150, 150, 20), "Current player #" + (passer.BotState.CurrentPlayerIndex + 1) + " of " + passer.BotState.Players.Count + ":");
                // N3 gives three decimals, e.g. 0.25 shows as 0.250.
                GUI.Label(new Rect(5, 170, 150, 20), "Stupidity level:  " + passer.BotState.CurrentPlayer.RandomChance.ToString("N3"));
                GUI.Label(new Rect(5, 190, 150, 20), "Moves add chance: " + passer.BotState.CurrentPlayer.AddMovesChance.ToString("N3"));
            }
        }

        /// <summary>
        /// Joined to the log for the scene's life (Awake to OnDestroy); it reacts only to errors and
        /// exceptions and only while isLoadNextLevelOnException is set.
        /// </summary>
        void OnLog(string msg, string stackTrace, LogType logType)
        {
            if(!isLoadNextLevelOnException)
                return;

            if(logType == LogType.Exception || logType == LogType.Error)
            {
                // The combined message becomes the pass's error text, which lists the level under
                // breakedLevels in DrawStatistics; the advance is then forced.
                SetLevelPassInfo(string.Format("msg:{0} stackTrace:{1}", msg, stackTrace));
                LoadNextLevel(true);
            }
        }

        public void SetLevelPassInfo(string errorMsg)
        {
            // Only step and time resources count, and if several exist the last one in the list
            // sets both values. Example: 18 of 30 steps spent gives 0.6 and a total of 30. Both
            // stay 0 when no such resource exists.
            float totalResourcePercentSpent = 0;
            int totalResourceAmount = 0;
            for (int i = 0; i < inGameCycleController.CurrentInGameResources.Count; i++)
            {
                InGameResource recource = inGameCycleController.CurrentInGameResources[i];
                if (recource is InGameResourceStep 
                    || recource is InGameResourceTime)
                {
                    totalResourcePercentSpent = recource.TotalSpent / (float)recource.inGameResorceModel.StartAmount;
                    totalResourceAmount = recource.inGameResorceModel.StartAmount;
                }
            }

            // IsWin is false for every result other than win, including passes ended by an error.
            var info = new LevelPassInfo
            {
                IsWin = inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.win,
                Level = inGameCycleController.CurrentLvl,
                Scores = inGameCycleController.CurrentScore,
                ErrorMsg = errorMsg,
                Progress = inGameCycleController.Progress,
                ResourceSpent = totalResourcePercentSpent,
                PlayerID = passer.BotState.CurrentPlayer.ID,
                RandomChance = passer.BotState.CurrentPlayer.RandomChance,
                ResourceTotal = totalResourceAmount
            };

            // Created on the first recorded pass of a run.
            if(passer.BotState.PassesInfo == null)
                passer.BotState.PassesInfo = new List<LevelPassInfo>();
            
            passer.BotState.PassesInfo.Add(info);      

            var csvPath = string.Format("{0}/bot_stat.csv", 
                                        PersistentDataPathProvider.persistentDataPath);

            // One CSV row is appended per pass; the file is not cleared here, so rows accumulate
            // across runs.
            File.AppendAllText(csvPath, info.ToCsv() + "\n");   
            DebugConsole.Log(info.ToJson().ToString()); 
        }

        #region UTIL
        public void LoadNextLevel(bool forcedLoadNextLvl = false) {
            // Saved before advancing, and again below when the run ends.
            passer.BotState.Save();

            LvlModel nextLvl = passer.BotState.BeginNextLevel(forcedLoadNextLvl);
            // The current level is finished and unloaded before the next one is prepared.
            inGameCycleController.finishGame();
            inGameCycleController.unloadLvl();

            if(nextLvl != null)
            {
                if(modelManager != null)
                {
                    // The scene loads only inside the callback, after the in-game model exists, so
                    // Targetlvl is complete when the in-game scene starts.
                    modelManager.LoadInGameModel(nextLvl, passer.BotState.FocusGroupID, (InGameModel inGame) => {
                        nextLvl.InGame = inGame;
                        passer.Targetlvl = nextLvl;

                        SceneComponentProvider.NotifyOnSceneUnloading();
                        SceneManager.LoadScene(inGameScene);
                    });
                }
            }
            else
            {
                passer.BotState.Save();

                // Restores normal speed, since BotStartScenario runs levels at 2x or 5x.
                Time.timeScale = 1;

                DrawStatistics(passer.BotState.PassesInfo);

                // A run started from the editor returns to the editor scene; any other run returns
                // to the lobby.
                if(passer.IsEditor)
                {
                    SceneComponentProvider.NotifyOnSceneUnloading();
                    SceneManager.LoadScene(editorScene);
                }
                else
                {
                    SceneComponentProvider.NotifyOnSceneUnloading();
                    SceneManager.LoadScene(lobbyScene);
                }           
            }
        }

        /// <summary>
        /// Groups every pass under its level title in one JSON file that each call overwrites. Each
        /// pass carrying an error message also adds its title to breakedLevels, once per such pass.
        /// Writing at index -1 appends to an array.
        /// </summary>
        private void DrawStatistics(List<LevelPassInfo> passesInfo)
        {
            var json = new JSONClass();
            json["breakedLevels"] = new JSONArray();

            foreach(LevelPassInfo info in passesInfo)
            {
                var infoJson = info.ToJson();

                if(!json.ContainsKey(info.Level.Title))
                {
                    json[info.Level.Title] = new JSONArray();
                }

                json[info.Level.Title][-1] = infoJson;

                if(!string.IsNullOrEmpty(info.ErrorMsg))
                {
                    json["breakedLevels"][-1] = info.Level.Title;
                }
            }

            var path = String.Format("{0}/bot_logs.txt", PersistentDataPathProvider.persistentDataPath);           
            File.WriteAllText(path, json.ToString());
        }
        #endregion
    }
}
