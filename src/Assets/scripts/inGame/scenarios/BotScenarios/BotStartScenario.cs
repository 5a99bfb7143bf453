/*
 * Prepares each bot level before the base start logic runs. It counts repeated passes of the same
 * level and picks the game speed. It copies the current player's randomness into both bot input
 * controllers and installs the adaptivity bot as the shuffle controller's input.
 */
using UnityEngine;
using Assets.Scripts.inGame.scenarios.BotScenarios;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame;
using Assets.scripts.inGame;
using Assets.scripts.lobby.lvlSelector;
using Assets.Scripts.inGame.PlayerGridInputController;

namespace Assets.Scripts.inGame.scenarios.BotScenarios
{
    public class BotStartScenario : StartScenario 
    {
        [SerializeField] private BotPlayerGridInputController inGameShuffleBot;
        [SerializeField] private BotPlayerGridInputController adaptivityShuffleBot;

        public override void loadLvl(LvlModel lvl) {
            // Compared by reference: a different target level restarts the pass count at 1, and
            // the same level increments it.
            if(passer.Targetlvl != passer.BotState.CurrentLevel)
            {
                passer.BotState.CurrentLevel = passer.Targetlvl;
                passer.BotState.CurrentLevelPass = 1;
            }
            else
            {
                passer.BotState.CurrentLevelPass++;
            }

            // Example: with more than 5 total passes, an untimed level runs at 5x; timed levels
            // and earlier passes run at 2x.
            if(passer.BotState.TotalPassesCount > 5 && !passer.Targetlvl.InGame.IsTimed)
            {
                Time.timeScale = 5;
            }
            else
            {
                Time.timeScale = 2;
            }

            // Both bots get the same random-step chance, though only the adaptivity bot is
            // assigned to the controller below.
            inGameShuffleBot.RandomStepChance = passer.BotState.CurrentPlayer.RandomChance;
            adaptivityShuffleBot.RandomStepChance = passer.BotState.CurrentPlayer.RandomChance;

            ShuffleInGameCycleController icc = FindObjectOfType<ShuffleInGameCycleController>();
            if(icc != null)
            {                
                icc.shuffleInputController = adaptivityShuffleBot;                
            }
            else
            {
                Debug.LogWarning("can not find ShuffleInGameCycleController");
            }

            DebugConsole.Log(string.Format("loaded {0} level", lvl.Title));
            base.loadLvl(lvl);
        }
    }
}
