/*
 * A block that, when damaged, adds movesChange to the first step resource of the running game,
 * then takes normal damage. The bonus applies only while the result is undecided, or during
 * pre-win if the static flag allows it.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

public class MovesChangeBlock : Block
{
    /// <summary>
    /// Shared by every instance; when false, damage during pre-win no longer changes the moves.
    /// </summary>
    public static bool addMovesOnPrewin = true;

    [HideInInspector]
    public int movesChange;
    InGameResourceStep targetResource;

    ShuffleInGameCycleController inGameCycleController
    {
        get
        {
            return SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)) as ShuffleInGameCycleController;
        }
    }

    public override void setBlockModel(BlockModel blockModel)
    {
        base.setBlockModel(blockModel);
        // The model must be a MovesChangeBlockModel; any other model makes this cast throw.
        MovesChangeBlockModel model = (MovesChangeBlockModel)blockModel;
        movesChange = model.MovesChange;

        // Keeps the first InGameResourceStep found; if there is none, targetResource stays null.
        foreach (var iir in inGameCycleController.CurrentInGameResources)
        {
            InGameResourceStep iirs = iir as InGameResourceStep;
            if (iirs != null)
            {
                targetResource = iirs;
                break;
            }
        }
    }

    public override bool damage(DamageType dmgType, bool makeCarpet = false)
    {
        if (inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.unknown ||
            (inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.preWin && addMovesOnPrewin))
        {
            targetResource.ModifyAmount(movesChange);
        }
        // Base damage runs whether or not the moves were changed.
        return base.damage(dmgType, makeCarpet);
    }
}
