/*
 * Shows a crown popup when the player's level score places among the top three results. Run calls
 * its callback at once only when no popup was opened; otherwise the popup is given PopupClosed and
 * PopupAbort as its handlers.
 */
using System;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.scenarios;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.lobby;
using Assets.scripts.lobby.popups;
using Assets.scripts.lobby.popups.winConditionsViewFactory;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class CatsViralWinScenario : ViralWinScenario
{
  private string popupResource = "YouGotCrown/pca_crownPopup";

  public CatsViralWinScenario(AbstractInGameCycleController cycleController, int prevScore) : base(cycleController, prevScore) { }

  public override void Run(Action cbAction)
  {
    scenarioCallback = cbAction;
    if (CheckLevelChampion() || cbAction == null)
      return;

    scenarioCallback();
  }

  private bool CheckLevelChampion()
  {
    if (!PrepareLevelResults())
      return false;

    int userPos = 0;
    // Checks at most the first three results. userPos is one plus the first index whose score ours
    // exceeds, so [500, 300, 100] with 400 gives 2, and it stays 0 if none is exceeded.
    int count = _userLevelResults.Count > 2 ? 3 : _userLevelResults.Count;
    for(int i = 0; i < count; i++)
    {
      if (ourResult.score > _userLevelResults[i].score)
      {
        userPos = i + 1;
        break;
      }
    }

    LvlModel lvlModel = _inGameCycleController.CurrentLvl;

    Singleton<PopupManager>.Instance.OpenPopup(popupResource,
      delegate(Popup popup) { ((YouGotCrownPopup) popup).Init(userPos, lvlModel); },
      PopupClosed,
      PopupAbort);

    return true;
  }
}
