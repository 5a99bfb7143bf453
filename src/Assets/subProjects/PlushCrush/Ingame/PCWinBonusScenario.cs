/*
 * Adjusts the bonus-level win. The opened popup, which must be a PCBonusWinPopup, gets the
 * win-condition view factory and hides its reward if the level was already completed. The win
 * modifications also mark the level completed.
 */
using System.Collections.Generic;
using Assets.Scripts.inGame.scenarios;
using UnityEngine;

namespace Assets.subProjects.PlushCrush.Ingame
{
  public class PCWinBonusScenario : BaseWinBonusScenario
  {
    protected override void onOpenWinPopupCallback(Popup popup)
    {
      base.onOpenWinPopupCallback(popup);
      PCBonusWinPopup popUp = (PCBonusWinPopup) popup;
      popUp.SetWinConditionFactory(_wcViewFactoyrController);
      if(isBonusLvlAlreadyCompleted)
      {
        popUp.HideReward();
      }
    }

    protected override List<UDModification> GetWinModifications()
    {
      List<UDModification> winModifications = base.GetWinModifications();
      winModifications.AddRange(LvlUserData.createLvlStateModification(inGameCycleController.CurrentLvl.Id, LvlUserData.LVL_STATE_COMPLETED));

      return winModifications;
    }
  }
}
