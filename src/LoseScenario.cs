using System;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;
using UnityUtils.GameEventModule;

/// <summary>
/// Follows the level result to the lose flow: at the pre-loss (a resource ran out) it finishes the
/// level, a loss is reported and leads back to the lobby; a level left by the player ends as a
/// forced loss. Subclasses put offers and popups in between.
/// </summary>
public class LoseScenario : MonoBehaviour
{
    protected AbstractGEManager GEManager;
    protected GameEventManager eventManager;
    protected StartScenario startScenario;

    public AbstractInGameCycleController inGameCycleController
    {
        get { return (AbstractInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)); }
    }

    protected virtual void Awake()
    {
        GEManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        eventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
        startScenario = FindObjectOfType<StartScenario>();
        // Subscribes in Awake so a result raised before Start is still caught.
        inGameCycleController.CurrentGameResultChangeEventHandler += onCurrentGameResultChangeEvent;
    }

    protected virtual void OnDestroy()
    {
        if (inGameCycleController != null)
        {
            inGameCycleController.CurrentGameResultChangeEventHandler -= onCurrentGameResultChangeEvent;
        }
    }

    /// <summary>
    /// Exit requested by the player; without a confirmation popup the level is left at once.
    /// </summary>
    public virtual void displayPreExitPopup()
    {
        breakInGame();
    }

    protected virtual void onCurrentGameResultChangeEvent(AbstractInGameCycleController.GameResult prevGameResult, AbstractInGameCycleController.GameResult currentGameResult)
    {
        switch (currentGameResult)
        {
            case AbstractInGameCycleController.GameResult.preLoss:
                onPreLose();
                break;
            case AbstractInGameCycleController.GameResult.loss:
                if (inGameCycleController.ForcedInGameResult)
                {
                    onForcedLose();
                }
                else
                {
                    onLose();
                }
                break;
        }
    }

    protected virtual void onPreLose()
    {
        finishInGame();
    }

    protected virtual void onLose()
    {
        SendLoseEvent();
        goToLobby();
    }

    protected virtual void onForcedLose()
    {
        goToLobby();
    }

    /// <summary>
    /// Ends the level; from a pre-loss the result becomes the loss.
    /// </summary>
    protected void finishInGame()
    {
        inGameCycleController.finishGame();
    }

    /// <summary>
    /// Leaves the level before its end: reported as a premature exit, then finished as a forced
    /// loss.
    /// </summary>
    protected virtual void breakInGame()
    {
        LvlModel lvl = inGameCycleController.CurrentLvl;
        GameEventsArgs args = new GameEventsArgs(null);
        args.SetArg(LoseScenarioEvents.PrematureExit.Args.lvlTitle, lvl.Title);
        args.SetArg(LoseScenarioEvents.PrematureExit.Args.currentScore, inGameCycleController.CurrentScore);
        args.SetArg(LoseScenarioEvents.PrematureExit.Args.progress, inGameCycleController.Progress);
        args.SetArg(LoseScenarioEvents.PrematureExit.Args.difficulty, lvl.InGame.DifficultLevel);
        eventManager.Notify(eventManager.RegisterGameEvent(LoseScenarioEvents.PrematureExit.name), args);
        finishInGame();
    }

    protected void SendLoseEvent()
    {
        LvlModel lvl = inGameCycleController.CurrentLvl;
        GameEventsArgs args = new GameEventsArgs(null);
        args.SetArg(LoseScenarioEvents.Lose.Args.lvlTitle, lvl.Title);
        if (lvl.Episode != null)
        {
            args.SetArg(LoseScenarioEvents.Lose.Args.episodeName, lvl.Episode.Name);
        }
        args.SetArg(LoseScenarioEvents.Lose.Args.currentScore, inGameCycleController.CurrentScore);
        args.SetArg(LoseScenarioEvents.Lose.Args.progress, inGameCycleController.Progress);
        args.SetArg(LoseScenarioEvents.Lose.Args.difficulty, lvl.InGame.DifficultLevel);
        LobbyToInGamePasser passer = LobbyToInGamePasser.getInstance();
        if (!float.IsNaN(passer.StartingKarma))
        {
            args.SetArg(LoseScenarioEvents.Lose.Args.startKarma, passer.StartingKarma);
        }
        eventManager.Notify(eventManager.RegisterGameEvent(LoseScenarioEvents.Lose.name), args);
    }

    protected virtual void goToLobby()
    {
        GameSceneLoader.GetInstance().LoadScene(GameSettingsModule.GameScenes.Lobby);
    }

    /// <summary>
    /// Plays the same level again.
    /// </summary>
    protected virtual void deinitAndLoadInGame()
    {
        GameSceneLoader.GetInstance().LoadLevel(inGameCycleController.CurrentLvl, false);
    }
}
