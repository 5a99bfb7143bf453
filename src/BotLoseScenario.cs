/*
 * Lose flow for bot runs. Before the loss, the current player may be granted extra moves or time
 * and keep playing. When the loss goes through, the pass is recorded and the bot moves on to the
 * next level.
 */
using UnityEngine;
using Assets.Scripts.inGame.scenarios.BotScenarios;
using System;

public class BotLoseScenario : LoseScenario
{
    [SerializeField] private BotFinishSceneario finishScenario;

    [SerializeField] private int stepAdd = 5;
    [SerializeField] private int timeAdd = 30;

    protected override void goToLobby()
    {        
        finishScenario.SetLevelPassInfo(string.Empty);
        finishScenario.LoadNextLevel();
    }

    protected override void onPreLose()
    {
        // Example: with AddMovesChance 0.3, a roll of 0.7 lets the loss proceed, while a roll of
        // 0.2 adds resources.
        float addChance = UnityEngine.Random.value;

        LobbyToInGamePasser passer = LobbyToInGamePasser.getInstance();
        if(passer.BotState.CurrentPlayer.AddMovesChance < addChance)
        {
            base.onPreLose();
        }
        else
        {
            // Paused while resources are topped up: each ended step resource gains stepAdd, and
            // each ended time resource gains timeAdd.
            inGameCycleController.pause();      
            
            foreach (InGameResource recource in inGameCycleController.CurrentInGameResources)
            {
                if(recource.isEnded)
                {
                    if(recource is InGameResourceStep)
                    {
                        recource.ModifyAmount(stepAdd);
                    }
                    else if(recource is InGameResourceTime)
                    {
                        recource.ModifyAmount(timeAdd);
                    }
                }
            }

            // If any resource is still ended after the top-up, the game finishes instead of
            // resuming.
            foreach (InGameResource recource in inGameCycleController.CurrentEndedInGameResources)
            {
                if(recource.isEnded)
                {
                    finishInGame();
                    return;
                }
            }
            
            inGameCycleController.resume();
        }
    }
}
