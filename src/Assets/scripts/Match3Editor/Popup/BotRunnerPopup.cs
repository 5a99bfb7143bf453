/*
 * Configures and starts an automated bot run over the levels picked in the inherited level
 * selector. On OK it reads the form and fills the BotRunningState held by the LobbyToInGamePasser
 * singleton. That state holds the cloned level queue, the focus group, and either one player with
 * a fixed pass target or a set of randomized players capped by a maximum pass count. RunBot then
 * takes the first level from that state, loads its in-game model and switches to the in-game
 * scene. Start fills the focus-group dropdown, whose selected name GetFGID and RunBot map back to
 * a FocusGroupModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Modules.PopupManager;
using Assets.scripts.Match3Editor.InGameEditor4;
using Assets.scripts.inGame;
using UnityEngine;
using UnityEngine.SceneManagement;
using Assets.Modules.utils.singletone;

namespace Assets.Scripts.Match3Editor.Popup {

    public class BotRunnerPopup:LevelSelectorPopup {
        [SerializeField] UIToggle isFixedPassesToggle;
        [SerializeField] UIInput levelPassesInput;
        [SerializeField] UIInput stupidChanceInput;
        [SerializeField] UIInput playersCountInput;
        [SerializeField] UIInput maxPlayerPassesInput;
        [SerializeField] UIPopupList fgList;        
        [SerializeField] string inGameSceneName = "jb_inGame";

        public override void OnOkButtonClick() {
            int levelPasses = 0;
            // int.TryParse writes 0 on failure, so an empty or non-numeric field ends at 1 pass,
            // as does any value of 0 or below.
            int.TryParse(levelPassesInput.value, out levelPasses);
            if (levelPasses <= 0) levelPasses = 1;

            float stupidChance = 0;
            float.TryParse(stupidChanceInput.value, out stupidChance);
            // The chance is forced into 0..1, e.g. "1.7" becomes 1 and "-0.2" becomes 0.
            stupidChance = Mathf.Clamp01(stupidChance);

            IEnumerable<LvlModel> selectedLevels = SelectedLevels;

            LobbyToInGamePasser passer = LobbyToInGamePasser.getInstance();
            passer.IsRunBot = true;
            passer.BotState = new BotRunningState();
            passer.BotState.FocusGroupID = GetFGID();
            passer.BotState.IsGamePlayAdaptivity = true;
            var levelPassQueue = selectedLevels.ToList();
            passer.BotState.LevelPassQueue = new List<LvlModel>();
            foreach(var lvl in levelPassQueue) {
                // The queue holds the result of Clone() for each selected level, not the
                // selector's own instances.
                passer.BotState.LevelPassQueue.Add((LvlModel)lvl.Clone());
            }
            bool isFixedPasses = isFixedPassesToggle.value;

            passer.BotState.CurrentPlayerIndex = 0;            

            // Mode 0 uses a single player with ID 0, the entered random chance and a fixed 0.5
            // add-moves chance, and stops at TargetLevelPass.
            if (isFixedPasses == true) {
                passer.BotState.PassMode = 0;
                BotPlayerInfo player = new BotPlayerInfo(0);
                player.RandomChance = stupidChance;
                player.AddMovesChance = 0.5f;
                passer.BotState.Players = new List<BotPlayerInfo> { player };
                passer.BotState.TargetLevelPass = levelPasses;
            } else {
                int cntPlayers = 1;
                // TryParse overwrites the initial 1 with 0 on failure, so the clamp below is what
                // keeps at least one player.
                int.TryParse(playersCountInput.value, out cntPlayers);
                if (cntPlayers < 1) cntPlayers = 1;

                passer.BotState.PassMode = 1;
                passer.BotState.Players = CreatePlayersList(cntPlayers);

                int maxPass = 100;
                // The initial 100 is also overwritten with 0 on a failed parse, so a blank field
                // gives a cap of 1, not 100.
                int.TryParse(maxPlayerPassesInput.value, out maxPass);
                if (maxPass <= 0) maxPass = 1;

                passer.BotState.MaxPlayerPasses = maxPass;
            }                        

            // This must run after BotState is filled, because RunBot takes its first level from
            // BotState.
            this.RunBot(isGamePlayAdaptivity: true, levelPassQueue: selectedLevels.ToList(), targetLevelPass: levelPasses, botRandomStepChance: stupidChance, isInGameBot: false);

            // Closes the popup through the base class once the run has been started.
            base.OnOkButtonClick();            
        }

        /// <summary>
        /// Player IDs start at 1, while fixed mode uses ID 0. Random.value lies in 0..1, so
        /// RandomChance lands in 0..0.95 and AddMovesChance in 0.2..1.0. For example, a roll of 0.5
        /// gives 0.475 and 0.6 respectively.
        /// </summary>
        List<BotPlayerInfo> CreatePlayersList(int cntPlayers) {
            var playersList = new List<BotPlayerInfo>();
            int idCnt = 1;
            for (int i = 1; i <= cntPlayers; ++i) {                
                BotPlayerInfo botInfo = new BotPlayerInfo(idCnt);
                botInfo.RandomChance = UnityEngine.Random.value * 0.95f;
                botInfo.AddMovesChance = UnityEngine.Random.value*0.8f+0.2f;
                idCnt++;
                playersList.Add(botInfo);
            }

            return playersList;
        }

        /// <summary>
        /// Resolves the focus group by the display name chosen in fgList, so that name must match a
        /// FocusGroupModel name.
        /// </summary>
        int GetFGID() {
            var geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            var mManager = (EditorJBGEModelManager)geManager.getModelManager();
            var fgModel = (FocusGroupModel)mManager.getModelByName(typeof(FocusGroupModel), fgList.value);
            return fgModel.Id;
        }

        protected virtual void RunBot(bool isGamePlayAdaptivity, List<LvlModel> levelPassQueue, int targetLevelPass, float botRandomStepChance, bool isInGameBot) {
            var geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            var mManager = (EditorJBGEModelManager)geManager.getModelManager();
            var fgModel = (FocusGroupModel)mManager.getModelByName(typeof(FocusGroupModel), fgList.value);

            LobbyToInGamePasser passer = LobbyToInGamePasser.getInstance();
            // Takes the first level from the state prepared in OnOkButtonClick.
            var firstLvl = passer.BotState.BeginNextLevel(false);
            
            mManager.LoadInGameModel(firstLvl, fgModel.Id, delegate(InGameModel inGame) {
                string path = string.Format("{0}/bot_stat.csv", PersistentDataPathProvider.persistentDataPath);

                // Truncates bot_stat.csv to empty before the run starts.
                System.IO.File.WriteAllText(path, string.Empty);
                var settings = (Assets.scripts.gameModules.gameSettings.GameSettings)ComponentProvider.GetProviderComponent(typeof(Assets.scripts.gameModules.gameSettings.GameSettings));
                // Music, sound and vibration are switched off in the shared GameSettings for the
                // run.
                settings.music = false;
                settings.sound = false;
                settings.vibration = false;
                firstLvl.InGame = inGame;
                // Hands the level, with its in-game model attached, to the in-game scene through
                // the passer, then loads that scene.
                passer.Targetlvl = firstLvl;
                SceneComponentProvider.NotifyOnSceneUnloading();
                SceneManager.LoadScene(inGameSceneName);
            });
        }

        void UpdateFGList() {
            var geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            var mManager = (EditorJBGEModelManager)geManager.getModelManager();

            // Rebuilds the list from scratch, adding one entry per FocusGroupModel name.
            fgList.Clear();
            var fgs = mManager.getModels(typeof(FocusGroupModel));
            foreach(var fg in fgs) {
                var fgModel = (FocusGroupModel)fg;
                fgList.AddItem(fgModel.name);
            }
        }

        protected override void Start() {
            base.Start();
            // Runs after base.Start, so the dropdown is filled before the user can press OK.
            UpdateFGList();
        }
    }
}
