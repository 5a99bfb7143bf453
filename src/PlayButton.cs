/*
 * Starts a manual play test of the level open in the editor. It puts the editor's current in-game
 * state on a clone of the level and resets the scene passer. It then sets the passer up for a run
 * without the bot, using a fresh bot state flagged for gameplay adaptivity, and loads the in-game
 * scene.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.Match3Editor.InGameEditor4;
using Assets.scripts.inGame.AdaptiveGameplay;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayButton : MonoBehaviour
{
    [SerializeField]
    InGameEditorScene editorScene;

    public void PlayCurrentLevel()
    {
        if(editorScene.currentLevel == null) {
            return;
        }
        var passer = LobbyToInGamePasser.getInstance();
        var clone = (LvlModel)editorScene.currentLevel.Clone();
        clone.InGame = editorScene.inGameEditor.GetCurrentInGame();
        passer.Reset();
        passer.Targetlvl = clone;
        passer.IsRunBot = false;
        passer.BotState = new BotRunningState();
        passer.BotState.IsGamePlayAdaptivity = true;
        SceneComponentProvider.NotifyOnSceneUnloading();
        SceneManager.LoadScene("pc_inGame 1");
    }
}
