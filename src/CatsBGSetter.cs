/*
 * Chooses the in-game background. Levels whose win conditions include a block target with id 1021
 * get the fixed octopus background; all other levels defer to the base selection.
 */
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame.bg;
using UnityEngine;

public class CatsBGSetter : BGSetter
{
  [SerializeField] string octopusTargetName;
  AbstractInGameCycleController inGameCycleController;

  const int octopus1021 = 1021;

  protected override string GetBGAssetName(string bgAssetName)
  {
    if (IsOctopusLevel())
    {
      return "inGameBackgrounds/Cats_ingame_octopus_bg";
    }

    string retBgAssetName = base.GetBGAssetName(bgAssetName);
    return retBgAssetName;
  }

  bool IsOctopusLevel()
  {
    // Only BlockWinConditionModel entries are checked, and the first match returns true.
    foreach (WinConditionModel winConditionModel in lvlModel.InGame.WinConditionModels)
    {
      if (winConditionModel is BlockWinConditionModel && (winConditionModel as BlockWinConditionModel).TargetBlock == octopus1021)
      {
        return true;
      }
    }
    return false;
  }
}
