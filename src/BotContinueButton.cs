/*
 * Resumes a saved bot run. The button shows only when a saved bot state exists. Its click loads
 * that state, requests the level's in-game model for the saved focus group, and switches to the
 * in-game scene once the model arrives.
 */
using Assets.scripts.Match3Editor.InGameEditor4;
using Assets.scripts.inGame.AdaptiveGameplay;
using Assets.scripts.inGame;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BotContinueButton : MonoBehaviour
{
    [SerializeField]
    string inGameScene;

    void Start()
    {
        gameObject.SetActive(BotRunningState.Exists());
    }

    public void OnClick()
    {
        var geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        var geModelManager = (EditorJBGEModelManager)geManager.getModelManager();
        var passer = LobbyToInGamePasser.getInstance();
        passer.BotState = BotRunningState.Load();
        passer.IsRunBot = true;
        geModelManager.LoadInGameModel(passer.BotState.CurrentLevel, passer.BotState.FocusGroupID,
        inGame => {
            // The scene loads only inside this callback, after the loaded in-game model is
            // attached to the level and the level is set as the target.
            passer.BotState.CurrentLevel.InGame = inGame;
            passer.Targetlvl = passer.BotState.CurrentLevel;
            SceneComponentProvider.NotifyOnSceneUnloading();
            SceneManager.LoadScene(inGameScene);
        });
    }
}
