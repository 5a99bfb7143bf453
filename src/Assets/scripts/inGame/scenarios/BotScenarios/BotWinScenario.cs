/*
 * Replaces the win flow's return to the lobby with recording a successful pass and moving the bot
 * to its next level.
 */
using UnityEngine;

namespace Assets.Scripts.inGame.scenarios.BotScenarios {
    public class BotWinScenario : WinScenario {              
        [SerializeField] private BotFinishSceneario finishScenario;

        protected override bool goToLobby() {
            finishScenario.SetLevelPassInfo(string.Empty);
            finishScenario.LoadNextLevel();
            return true;
        }

    }
}
