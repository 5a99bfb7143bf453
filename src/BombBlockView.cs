/*
 * Starts a bomb view's animator on preWin or notPreWin, chosen from the scene cycle controller's
 * current game result, before the magic candy setup runs.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

public class BombBlockView : MagicCandyBlockView
{
    public override void setModel(Block block)
    {
        var inGameCycleController = SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;

        // The cast uses as, so a missing cycle controller leaves inGameCycleController null and this line throws.
        if (inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.preWin)
        {
            if (animator != null)
            {
                animator.enabled = true;
                animator.SetTrigger("preWin");
            }
        }
        else
        {
            if (animator != null)
            {
                animator.enabled = true;
                animator.SetTrigger("notPreWin");
            }
        }
        
        base.setModel(block);
    }

    /// <summary>
    /// Both overrides only call the base implementation.
    /// </summary>
    public override void OnCellChange(CellPosition cellPosition)
    {
        base.OnCellChange(cellPosition);
    }

    public override void ApplyDamage()
    {
        base.ApplyDamage();
    }
}
