/*
 * Announces an amulet offer after certain won levels. CheckCondition finds which entry matched and
 * keeps its index in offerNum. Execute opens the popup at that index, so it relies on an earlier
 * successful CheckCondition.
 */
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.Models.UserProfile;
using UnityEngine;

public class AmuletAnnoncer : AbstractScenarioItem
{
  [SerializeField] private int[] showAfterLvlNums;
  [SerializeField] private string[] amuletAnnoncePopups;

  private int offerNum;

  public override void Execute()
  {
    Singleton<PopupManager>.Instance.OpenPopup(amuletAnnoncePopups[offerNum]);
  }

  public override bool CheckCondition()
  {
    List<UserLevelModel> lastLevelData = Singleton<UserProfileController>.Instance.UserProfile.LevelModels;
    if (lastLevelData == null || lastLevelData.Count == 0)
      return false;
    UserLevelModel model = lastLevelData[lastLevelData.Count - 1];
    if (!model.IsWin)
      return false;
    LvlModel lastRunnedLvl = LobbyToInGamePasser.getInstance().LastRunnedLvl;
    if (lastRunnedLvl == null)
      return false;
    if (lastRunnedLvl.Episode.Season.Name != "season1")
      return false;
    // The number checked is calcLvlNumber() plus one, and showAfterLvlNums and amuletAnnoncePopups
    // are read at the same index. For example, with [5, 12], a last level numbered 4 gives 5, so
    // offerNum becomes 0.
    int lvlNumber = lastRunnedLvl.calcLvlNumber() + 1;
    for (int index = 0; index < showAfterLvlNums.Length; ++index)
    {
      if (lvlNumber == showAfterLvlNums[index])
      {
        offerNum = index;
        return true;
      }
    }
    return false;
  }
}
