/*
 * A bomb that, after its delayed damage effects, pushes the movable blocks above its blast columns
 * upward with a tween. Their positions stay locked during the push. After duration plus delay, the
 * positions are unlocked and each block still present is handed to the collapse solver as fallen.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using UnityEngine;

public class RepulsionBombBlock : BombBlock
{
    public AnimationCurve repulsionCurve;
    public float repulsionDuration;
    public float repulsionForce;

    public void Repulse()
    {
        var cellsAbove = GetCellsAbove();
        ApplyRepulsion(cellsAbove);
    }

    protected override void ApplyDelayedDamageEffects()
    {
        base.ApplyDelayedDamageEffects();
        Repulse();
    }

    protected List<CellPosition> GetCellsAbove()
    {
        var res = new List<CellPosition>();

        if (cellPosition == null)
        {
            DebugConsole.Log("Bomb is not in cellPosition", this, LogType.Error, true);
            return res;
        }

        var rows = MagicCandyBlock.ingameCycleController.Grid.height;
        // Scans the columns within Radius of the bomb's column in the current sector, for example
        // columns 3 to 5 for Radius 1 at column 4. Each column is scanned from the row after the
        // bomb's to the grid height. Empty, locked or collapsing positions are skipped, but the
        // scan continues past them. The first non-dynamic block ends that column.
        for (var col = cellPosition.currentSectorLocalCol - Radius; col <= cellPosition.currentSectorLocalCol + Radius; col++)
            for (var row = cellPosition.currentSectorLocalRow + 1; row < rows; row++)
            {
                var cellPos = MagicCandyBlock.ingameCycleController.Grid.GetCellPositionForced(col, row);
                if (ValidateAsRepulsionTarget(cellPos))
                    res.Add(cellPos);
                else if (ValidateAsBlocker(cellPos))
                    break;
            }

        return res;
    }
    protected void ApplyRepulsion(List<CellPosition> cellsAbove)
    {
        // The push distance is repulsionForce cell heights along y.
        var amount = new Vector3(0, MagicCandyBlock.ingameCycleController.Grid.cellHeight * repulsionForce, 0);
        // The push starts after the last entry in delays, or at once when there are no delays.
        var repulseDelay = delays != null && delays.Length > 0 ? delays[delays.Length - 1] : 0;
        for (var i = 0; i < cellsAbove.Count; i++)
        {
            // Marking the block collapsing and locking its position makes
            // ValidateAsRepulsionTarget reject it until UnlockCells runs.
            cellsAbove[i].cell.block.SetIsCollapsing(true);
            cellsAbove[i].IsLock = true;
            LeanTween.move(cellsAbove[i].cell.block.gameObject, cellsAbove[i].cell.block.transform.position + amount
                          , repulsionDuration).setEase(repulsionCurve).setDelay(repulseDelay);
        }

        // The unlock runs on the shared runner rather than on this block, after the tween's delay
        // plus its duration.
        CoroutineRunner.Instance.StartCoroutine(UnlockCells(repulsionDuration + repulseDelay, cellsAbove));
    }
    private IEnumerator UnlockCells(float repulsionDuration, List<CellPosition> cellsAbove)
    {
        // This parameter hides the field. It holds the total wait, which is the duration plus the
        // delay.
        yield return new WaitForSeconds(repulsionDuration);
        try
        {
            foreach (var cp in cellsAbove)
            {
                cp.IsLock = false;
                if (cp.cell != null && cp.cell.block != null)
                    MagicCandyBlock.ingameCycleController.CollapseSolver.ExternalOnBlockFell(cp.cell.block);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            Debug.LogError("Bomb repulse exception");
        }
    }
    protected bool ValidateAsRepulsionTarget(CellPosition cp)
    {
        // A target must be a free, unlocked, dynamic block that is not already collapsing.
        return cp != null && cp.IsLock == false
                          && cp.cell != null && cp.cell.block != null
                          && cp.cell.block.isCollapsing == false
                          && cp.cell.block.dynamic;
    }
    protected bool ValidateAsBlocker(CellPosition cp)
    {
        // Only a non-dynamic block stops the column scan. Empty cells and locked or collapsing
        // dynamic blocks do not stop it.
        return cp != null && cp.cell != null && cp.cell.block != null
                          && cp.cell.block.dynamic == false;
    }
}
