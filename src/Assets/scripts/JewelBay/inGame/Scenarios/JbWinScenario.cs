/*
 * Extends the base win flow. It adds a modification that marks the current level as completed to
 * the list of win modifications the base class builds.
 */
using Assets.Scripts.inGame.scenarios;
using System.Collections.Generic;
using Random = System.Random;

namespace Assets.scripts.JewelBay.inGame.Scenarios {
  public class JbWinScenario : BaseWinScenario {
    protected override void onWin() {
      base.onWin();
    }

    protected override List<UDModification> GetWinModifications() {
      var result = base.GetWinModifications();
      result.AddRange(LvlUserData.createLvlStateModification(inGameCycleController.CurrentLvl.Id, LvlUserData.LVL_STATE_COMPLETED));
      return result;
    }
  }
}
