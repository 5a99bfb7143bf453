/*
 * Drives what happens after a level is won. Awake subscribes to game result changes: preWin calls
 * an overridable hook, and win runs onWin. onWin counts stars, publishes "WinScenario.win" with
 * level statistics, then builds and starts a queue of win actions. An action that returns false
 * lets the next one run at once. An action that returns true holds the queue until
 * onWinActionComplete is called. Subclasses add steps by overriding initWinActionQueue.
 */
using UnityUtils.GameEventModule;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using GEM;
using GameSettingsModule;
using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using UnityEngine;
using Random = System.Random;

namespace Assets.Scripts.inGame.scenarios {
  public class WinScenario : MonoBehaviour {
    /// <summary>
    /// Resolved from the scene provider on every access, not cached.
    /// </summary>
    public BaseInGameCycleController inGameCycleController {
      get { return (BaseInGameCycleController) SceneComponentProvider.GetComponent(typeof (BaseInGameCycleController)); }
    }

    protected LobbyToInGamePasser passer;
    protected CommonGEModelManager geModelManager;
    protected GameEventManager eventManager;
    protected Queue<Func<bool>> winActionQueue;
    protected int stars;
    protected bool wentToLobby;

    protected virtual void Awake() {
      passer = LobbyToInGamePasser.getInstance();
      var geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof (AbstractGEManager));
      this.geModelManager = (CommonGEModelManager)geManager.getModelManager();
      eventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof (GameEventManager));
      inGameCycleController.CurrentGameResultChangeEventHandler += onCurrentGameResultChangeEvent;
    }

    protected virtual void onCurrentGameResultChangeEvent(AbstractInGameCycleController.GameResult prevGameResult, AbstractInGameCycleController.GameResult currentGameResult) {
      switch (currentGameResult)
      {
        case AbstractInGameCycleController.GameResult.win:
          onWin();
          break;
        case AbstractInGameCycleController.GameResult.preWin:
          OnPreWin();
          break;
      }
    }

    /// <summary>
    /// The default queue only returns to the lobby. Overrides that enqueue steps before it delay
    /// leaving the scene.
    /// </summary>
    protected virtual void initWinActionQueue() {
      winActionQueue = new Queue<Func<bool>>();
      winActionQueue.Enqueue(goToLobby);
    }

    /// <summary>
    /// Recurses through consecutive actions that return false. An empty queue only logs a warning.
    /// </summary>
    private void runNextWinAction() {
      if (winActionQueue.Count > 0) {
        Func<bool> winAction = winActionQueue.Dequeue();
        bool hasDone = winAction();
        if (!hasDone) {
          runNextWinAction();
        }
      } else {
        UnityEngine.Debug.LogWarning("winActionQueue.Count <= 0!");
      }
    }

    protected void onWinActionComplete() {
      runNextWinAction();
    }

    protected virtual void OnPreWin() {    }

    protected virtual void onWin() {
      stars = calcStarCount();
      var lvlModel = inGameCycleController.CurrentLvl;

      // True when the level has user data and was not complete before this win, which marks a
      // first completion.
      var isFirstLevelComplete = lvlModel.lvlUD != null && !lvlModel.lvlUD.isComplete;
      var isMainSeason = lvlModel.Episode != null && lvlModel.Episode.Season != null && lvlModel.Episode.Season.IsMain;

      GameEventsArgs winEventArgs = new GameEventsArgs();
      if (lvlModel.Episode != null)
      {
        winEventArgs.SetArg("episodeName", lvlModel.Episode.Name);
      }
      winEventArgs.SetArg("lvlTitle", inGameCycleController.CurrentLvl.Title);
      winEventArgs.SetArg("currentScore", inGameCycleController.CurrentScore);
      winEventArgs.SetArg("currentStarCount", stars);
      winEventArgs.SetArg("isFirstLevelComplete", isFirstLevelComplete);
      winEventArgs.SetArg("isMainSeason", isMainSeason);
      winEventArgs.SetArg("difficulty", inGameCycleController.CurrentLvl.InGame.DifficultLevel);
      // Optional arguments are added only when their data is present. A NaN starting karma is left
      // out.
      if (geModelManager.RumResource.ResourceUserData != null)
      {
        winEventArgs.SetArg("questStars", geModelManager.RumResource.ResourceUserData.Value);
      }

      if (!float.IsNaN(passer.StartingKarma))
       {
           winEventArgs.SetArg("startKarma", passer.StartingKarma);
       }

      eventManager.Notify(eventManager.RegisterGameEvent("WinScenario.win"), winEventArgs);
      
      // The queue is rebuilt on each win before the first action runs.
      initWinActionQueue();
      runNextWinAction();
    }

    /// <summary>
    /// Counts completed win conditions whose model id is one of the level's star condition ids.
    /// Example: star ids {1,3} with conditions 1, 2 and 3 complete gives 2.
    /// </summary>
    private int calcStarCount() {
      int count = 0;
      HashSet<int> winConditionsIdSet = new HashSet<int>(inGameCycleController.CurrentLvl.InGame.getStarWinConditionsId(geModelManager));
      foreach (var winCondition in inGameCycleController.CurrentWinConditions) {
        if(winCondition.isComplete && winConditionsIdSet.Contains(winCondition.winConditionModel.Id))
          count++;
      }
      return count;
    } 

    /// <summary>
    /// The flag makes the lobby scene load only once. Both branches report the action as done.
    /// </summary>
    protected virtual bool goToLobby() {
      if (wentToLobby) {
        return true;
      }
      wentToLobby = true;
      GameSceneLoader.GetInstance().LoadScene(GameScenes.Lobby);
      return true;
    }
  }
}
