/*
 * Runs the level win with extra rewards, a delayed win popup, an optional crown popup and free
 * booster popups. showWinPopup only starts a coroutine that waits for blob modals and the pre-win
 * animation before the real popup opens. Closing that popup may first run the free boosters
 * scenario, whose Finished event completes the base close. Going to the lobby loads the last quest
 * scene instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.Scripts.inGame.scenarios;
using Assets.scripts.inGame;
using Assets.scripts.lobby.popups;
using Assets.scripts.lobby.popups.winConditionsViewFactory;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using InGame;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Assets.subProjects.PlushCrush.Ingame
{
  public class PCWinScenario : BaseWinScenario
  {
    [SerializeField] private BasePreWinAnimation preWinPopupAnimations;
    [SerializeField] private FreeBoostersScenario freeBoostersScenario;

    private Popup winPopup;
    /// <summary>
    /// Adds the completed state, and one RumResource unit outside the chests season. At level 15 of
    /// an episode it also adds the free wheel spin's depleting modification, plus unlocking of the
    /// next episode when one exists.
    /// </summary>
    protected override List<UDModification> GetWinModifications()
    {
      var winModifications = base.GetWinModifications();
      var userDataManager = (QUAVATRAUserDataManger)gem.getUserDataManager();
      winModifications.AddRange(LvlUserData.createLvlStateModification(inGameCycleController.CurrentLvl.Id, LvlUserData.LVL_STATE_COMPLETED));
      if(inGameCycleController.CurrentLvl.Episode.Season.Name != "seasonChests")
        winModifications.AddRange(geModelManager.RumResource.ResourceUserData.CreateModificationByValue(1, false));
      if(userDataManager.CalcLvlNumberInEpisode(inGameCycleController.CurrentLvl) == 15)
      {
        winModifications.AddRange(geModelManager.FreeSpinOfFortuneWheelResource.ResourceUserData.
          CreateDepletingModification());
        EpisodeModel nextEpisode = userDataManager.GetNextEpisode(inGameCycleController.CurrentLvl.Episode);
        if (nextEpisode != null)
          winModifications.AddRange(nextEpisode.EpisodeUserData.CreateModificationsOnUnlocking());
      }
      return winModifications;
    }

    /// <summary>
    /// Returns true at once; the popup itself opens later from WaitForBlobsToFinish.
    /// </summary>
    protected override bool showWinPopup()
    {
      StartCoroutine(WaitForBlobsToFinish());
      return true;
    }

    private bool _ShowWinPopup()
    {
      Destroy(inGameCycleController.ExplosionsStorage.gameObject);
      if (inGameCycleController.CurrentLvl.Episode.Season.Name == "seasonChests")
        return ShowChestWinPopup();
      return base.showWinPopup();
    }

    private bool ShowChestWinPopup()
    {
      Singleton<PopupManager>.Instance.OpenPopup("LevelChestCompletePopup/pc_LevelChestCompletePopup", onOpenWinPopupCallback, OnWinPopupClosed);
      return true;
    }

    protected IEnumerator WaitForBlobsToFinish()
    {
      // Skips one frame before checking the blob modal, then waits the seconds that
      // HideIngameParts returns.
      yield return null;
      while (blobManager != null && blobManager.IsModalOnTop)
      {
        yield return null;
      }
      yield return new WaitForSeconds(preWinPopupAnimations.HideIngameParts());
      _ShowWinPopup();
    }

    protected override void initWinActionQueue()
    {
      base.initWinActionQueue();
      winActionQueue.Enqueue(StartViralPopupScenario);
    }

    private bool StartViralPopupScenario()
    {
      // Returns false for forced results and bonus levels. Otherwise it returns true and leaves
      // continuing to the viral scenario's call of onWinActionComplete.
      if (inGameCycleController.ForcedInGameResult || inGameCycleController.CurrentLvl.IsBonus)
        return false;

      CatsViralWinScenario catsViralWinScenario = new CatsViralWinScenario(inGameCycleController, myPrevScore);
      Action cb = onWinActionComplete;
      catsViralWinScenario.Run(cb);

      return true;
    }

    protected override void loadNextLvl(LvlModel nextLvl)
    {
      var userDataManager = (QUAVATRAUserDataManger)gem.getUserDataManager();
      // The next level is loaded directly only if it exists, is unlocked at the current star
      // count, has never been scored, and lives are unlimited or above zero. For example, with
      // finite lives at 0 the player goes to the lobby.
      if (nextLvl != null && !nextLvl.lvlUD.isLock(userDataManager.GetStarCount()) && (geModelManager.LifeResource.ResourceUserData.IsInfinited || geModelManager.LifeResource.ResourceUserData.Value > 0) && nextLvl.lvlUD.score == 0)
      {
        if (!GameSceneLoader.GetInstance().LoadLevel(nextLvl, false, string.Empty))
        {
          // Below 20 lives the lobby is given the next level as TargetPopupLvlModel, which may be
          // null when there is no next level.
          if (geModelManager.LifeResource.ResourceUserData.Value < 20)
            LobbyToInGamePasser.getInstance().TargetPopupLvlModel = nextLvl;
          goToLobby();
        }
      }
      else
      {
        if (geModelManager.LifeResource.ResourceUserData.Value < 20)
          LobbyToInGamePasser.getInstance().TargetPopupLvlModel = nextLvl;
        goToLobby();
      }
    }

    protected override void OnWinPopupClosed(Popup popup)
    {
      if (freeBoostersScenario != null)
      {
        // The popup is kept in winPopup so OnFreeBoostersFinished can pass it to the base close
        // once the boosters are done.
        freeBoostersScenario.Finished += OnFreeBoostersFinished;
        freeBoostersScenario.Init(inGameCycleController.CurrentLvl);
        winPopup = popup;
        freeBoostersScenario.Run();
      }
      else
      {
        base.OnWinPopupClosed(popup);
      }
    }

    protected override bool goToLobby()
    {
      // Guarded so repeated calls load the scene only once.
      if (wentToLobby)
        return true;
      wentToLobby = true;
      PixelCrushers.DialogueSystem.DialogueManager.QuestSceneManager.LoadLastQuestScene();
      return true;
    }

    private void OnFreeBoostersFinished()
    {
      base.OnWinPopupClosed(winPopup);
    }
  }
}
