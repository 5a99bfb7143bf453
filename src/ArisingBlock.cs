/*
 * Makes a block climb the grid one cell at a time along the reverse gravity chain. Rise scans
 * upward: if no position above has a cell, the block raises ReachTopEvent. Otherwise, when the
 * position directly above has a cell, Rise starts a coroutine that waits for both cells to settle.
 * It then swaps this block with the one above, using the CollapseSolver fetched in Awake to detect
 * falling blocks. Destroying the block stops any pending swap coroutine.
 */
using System.Collections;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using UnityEngine;
using System;
using System.Collections.Generic;

public class ArisingBlock : Block
{
    private CollapseSolver collapseSolver;
    public event Action<ArisingBlock> ReachTopEvent;

    protected override void Awake()
    {
        base.Awake();
        collapseSolver = SceneComponentProvider.GetComponent(typeof(CollapseSolver)) as CollapseSolver;
    }

    /// <summary>
    /// Stops at the first position above that has a cell. If cells exist further up but the
    /// position directly above has none, the block neither reaches the top nor swaps this call.
    /// </summary>
    public void Rise()
    {
        CellPosition prevCP = cellPosition.PrevGravityCellPosition;
        bool doesExist = true;

        while (prevCP != null)
        {
            if (prevCP.cell != null)
            {
                doesExist = false;
                break;
            }
            prevCP = prevCP.PrevGravityCellPosition;
        }
        if (doesExist)
        {
            OnReachTop();
        }
        else
        {
            if (cellPosition.PrevGravityCellPosition.cell != null)
            {
                TrySwap();
            }
        }
    }

    private void TrySwap()
    {
        StartCoroutine(SwapPosibilityAwaitingCoroutine());
    }

    /// <summary>
    /// Waits two frames, then waits until neither position is locked, collapsing or tweening, then
    /// for any fall into an empty upper cell to end. Each wait is followed by a check, because the
    /// block or its positions may be gone by then.
    /// </summary>
    private IEnumerator SwapPosibilityAwaitingCoroutine()
    {
        yield return null;
        yield return null;

        // this == null relies on Unity's destroyed-object equality, so the coroutine ends quietly
        // if the block was destroyed during the wait.
        if (this == null || cellPosition == null || cellPosition.PrevGravityCellPosition == null || collapseSolver == null) yield break;
        while (InUse(cellPosition) || InUse(cellPosition.PrevGravityCellPosition))
        {
            yield return null;
        }
        if (this == null || cellPosition == null || cellPosition.PrevGravityCellPosition == null || collapseSolver == null) yield break;

        // When the upper cell is empty, keep waiting while something is falling into it or while
        // the block that landed there is still collapsing.
        if (cellPosition.PrevGravityCellPosition.cell != null && cellPosition.PrevGravityCellPosition.cell.block == null)
        {
            while ((collapseSolver.IsSomethingFallingLinear(cellPosition.PrevGravityCellPosition) && cellPosition.PrevGravityCellPosition.cell.block == null) ||
                (cellPosition.PrevGravityCellPosition.cell.block != null && cellPosition.PrevGravityCellPosition.cell.block.isCollapsing))
            {
                yield return null;
                if (cellPosition.PrevGravityCellPosition == null || cellPosition == null || collapseSolver == null) yield break;
            }
        }
        if (this == null || cellPosition == null || cellPosition.PrevGravityCellPosition == null || collapseSolver == null) yield break;

        if (IsValidForSwap(cellPosition.PrevGravityCellPosition))
        {
            // Kept before moving so the displaced block goes into the cell this block just left,
            // whatever cellPosition points to afterwards.
            CellPosition currCP = cellPosition;
            LeanTween.cancel(this.gameObject);
            // SetBlock returns the block that occupied the upper cell, if any. That block is moved
            // down to complete the swap.
            var swapBlock = cellPosition.PrevGravityCellPosition.cell.SetBlock(this, 0.5f);

            if (swapBlock != null)
            {
                LeanTween.cancel(swapBlock.gameObject);
                currCP.cell.SetBlock(swapBlock, 0.5f);
            }
        }
    }

    /// <summary>
    /// A null position counts as free. A position is busy when it is locked or its block is
    /// collapsing, nearly collapsing or tweening.
    /// </summary>
    private bool InUse(CellPosition cp)
    {
        if (cp == null) return false;
        return cp.IsLock || (cp.cell != null && cp.cell.block != null && (cp.cell.block.isCollapsing || cp.cell.block.IsKindaCollapsing || cp.cell.block.isTweening));
    }


    private void OnReachTop()
    {
        if (ReachTopEvent != null)
        {
            ReachTopEvent(this);
        }
    }

    /// <summary>
    /// Requires this block's own position not to be shuffle-locked and to have a cell. The target
    /// must hold an unlocked block that is a bonus, basic or ice, or an extra swappable type.
    /// </summary>
    private bool IsValidForSwap(CellPosition cp)
    {
        return cellPosition.shuffleLockBit != (int)BlockShuffleLockFlagEnum.Locked && cellPosition.cell != null && ArisingBlockGeneratorCell.IsBlockExistAndNoLock(cp) &&
            (IsBonus(cp) || ArisingBlockGeneratorCell.IsBasicOrIce(cp) || HasAdditionalSwapableBlock(cp));
    }

    private static bool IsBonus(CellPosition cp)
    {
        if (cp.cell.block is MagicCandyBlock ||
            cp.cell.block is MulticolorBlock ||
            cp.cell.block is TowelRollBlock)
        {
            return true;
        }

       
        return false;
    }
    /// <summary>
    /// Matched by exact runtime type, so subclasses of LanternBlock are not swappable through this
    /// set.
    /// </summary>
    private static HashSet<Type> swapableTypesHash = new HashSet<Type>()
    {
        typeof(LanternBlock)
    };

    private static bool HasAdditionalSwapableBlock(CellPosition cp)
    {
        if (swapableTypesHash.Contains(cp.cell.block.GetType()))
        {
            return true;
        }

        return false;
    }

    protected override void onDestroy(bool isSilent = false)
    {
        base.onDestroy(isSilent);
        StopAllCoroutines();
    }
}
