/*
 * Bomb block whose blast reaches only the four cells beside its own. A static helper finds those
 * neighbours, and GetInternalSubCellPosDmgController builds one non-pausing damage controller for
 * them. Before that it adds any controllers from a decorated block and decides whether to lay a
 * carpet. GetDmgCellPositions instead stores the neighbours for later and returns null;
 * ApplyDelayedDamage later damages the stored cells, once, as Elements damage.
 */
using Assets.modules.utils.pool;
using Assets.scripts.inGame;
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame.blockChain;
using System;

public class FireworkBlock : TotalRepulsionBombBlock
{
    /// <summary>
    /// Returns the col+1, col-1, row+1 and row-1 neighbours in sector-local coordinates, skipping
    /// any the grid returns as null; a null grid or start gives an empty list. Example: start at
    /// col 4, row 2 yields (5,2), (3,2), (4,3) and (4,1).
    /// </summary>
    public static List<CellPosition> GetCellPositionAffectedByFirework(InGameGrid grid, CellPosition startCellPos)
    {
        List<CellPosition> cellPositions = new List<CellPosition>();
        if (grid == null || startCellPos == null)
            return cellPositions;

        int col = startCellPos.currentSectorLocalCol;
        int row = startCellPos.currentSectorLocalRow;

        CellPosition cellPos = grid.GetCellPositionForced(col + 1, row);
        if (cellPos != null)
            cellPositions.Add(cellPos);

        cellPos = grid.GetCellPositionForced(col - 1, row);
        if (cellPos != null)
            cellPositions.Add(cellPos);

        cellPos = grid.GetCellPositionForced(col, row + 1);
        if (cellPos != null)
            cellPositions.Add(cellPos);

        cellPos = grid.GetCellPositionForced(col, row - 1);
        if (cellPos != null)
            cellPositions.Add(cellPos);

        return cellPositions;
    }

    protected override List<CellPositionDamagingController> GetInternalSubCellPosDmgController(
        CellPositionDamagingControllerFactory cpDmgControllerFactoy,
        CellPositionDamagingController cpDmgController,
        CellPosition myCellPos,
        InGameGrid grid,
        bool makeCarpet)
    {
        // A negative deathColor counts as unset; the value picked here is shared with every block
        // hit below, so they all receive the same one.
        if (deathColor < 0)
            deathColor = UnityEngine.Random.Range(0, int.MaxValue);

        List<CellPositionDamagingController> cpDamagingControllers = new List<CellPositionDamagingController>();

        // A decorated block's own controllers join the list only when this block lets damage
        // through.
        if (decoratedBlock != null && damageBypass)
        {
            List<CellPositionDamagingController> dmgControllers = decoratedBlock.GetSubCellPosDmgController(cpDmgControllerFactoy, cpDmgController, myCellPos, grid, makeCarpet);
            if (dmgControllers != null)
            {
                cpDamagingControllers.AddRange(dmgControllers);
            }
        }

        var cell = myCellPos.cell;
        var carpet = makeCarpet;
        // Without an explicit carpet request, a carpet is still laid if any cell in the decoration
        // chain of this cell, or of the shuffle cell, has type carpetCell.
        if (!carpet)
        {
            while (cell != null)
            {
                if (cell.cellModel.Type == "carpetCell")
                {
                    carpet = true;
                    break;
                }
                cell = cell.decoratedCell;
            }
            if (shuffleCell != null)
            {
                cell = shuffleCell.cell;
                while (cell != null)
                {
                    if (cell.cellModel.Type == "carpetCell")
                    {
                        carpet = true;
                        break;
                    }
                    cell = cell.decoratedCell;
                }
            }
        }

        if (carpet)
        {
            myCellPos.TryGenerateCarpet();
        }

        CellPositionDamagingController cellPosDmgController = createDamageController(cpDmgControllerFactoy);
        cellPosDmgController.NoPause = true;
        // Only the first entry of delays is used, since there is a single controller.
        cellPosDmgController.DamageDelay = delays[0];

        var affectedCellPositions = GetCellPositionAffectedByFirework(grid, myCellPos);
        if (affectedCellPositions != null)
        {
            // Each neighbour sits at Manhattan distance 1, so with radius 0 the test 1 <= 0 + 1
            // passes for every one of them.
            if (isRadiusRound)
            {
                for (int i = 0; i < affectedCellPositions.Count; i++)
                {
                    if (Mathf.Abs(affectedCellPositions[i].currentSectorLocalCol - myCellPos.currentSectorLocalCol) + Mathf.Abs(affectedCellPositions[i].currentSectorLocalRow - myCellPos.currentSectorLocalRow) <= radius + 1)
                    {
                        cellPosDmgController.AddCellPos(affectedCellPositions[i]);

                        if (affectedCellPositions[i].cell != null && affectedCellPositions[i].cell.block != null)
                        {
                            // Each hit block takes the shared death colour and is drawn 10 sorting
                            // orders higher.
                            affectedCellPositions[i].cell.block.deathColor = deathColor;
                            if (affectedCellPositions[i].cell.block != null && affectedCellPositions[i].cell.block.view != null && affectedCellPositions[i].cell.block.view.Sprites != null)
                            {
                                affectedCellPositions[i].cell.block.view.Sprites.increaseOrderInLayer(10);
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var cellPos in affectedCellPositions)
                {
                    cellPosDmgController.AddCellPos(cellPos);

                    if (cellPos.cell != null && cellPos.cell.block != null)
                    {
                        cellPos.cell.block.deathColor = deathColor;
                        if (cellPos.cell.block.view != null && cellPos.cell.block.view.Sprites != null)
                        {
                            cellPos.cell.block.view.Sprites.increaseOrderInLayer(10);
                        }
                    }
                }
            }
        }

        var subList = new List<CellPositionDamagingController>();
        cellPosDmgController.placeCarpet = carpet;
        subList.Add(cellPosDmgController);
        return subList;
    }

    public override List<CellPosition> GetDmgCellPositions(CellPosition myCellPos, bool makeCarpet, Assets.scripts.inGame.blockChain.DamageType damageSourceType)
    {
        // The carpet flag is refreshed on every call, even when damage is already pending.
        delayedCarpet = CheckForCarpet(myCellPos, makeCarpet);
        // A pending list means the delay is already running; both paths return null, so the caller
        // damages nothing right away.
        if (delayedDamageCellPositions.Count > 0)
        {
            return null;
        }
        // Uses the block's own Grid and cellPosition rather than the myCellPos argument.
        delayedDamageCellPositions = GetCellPositionAffectedByFirework(Grid, cellPosition);

        StartCoroutine(WaitToApplyDelayerDamage());
        return null;
    }


    public override void ApplyDelayedDamage()
    {
        // The flag makes the delayed damage one-shot: later calls return before the effects play
        // again.
        if (ApplyDelayerDamage)
            return;

        ApplyDelayerDamage = true;


        ApplyDelayedDamageEffects();

        if (delayedDamageCellPositions == null)
        {
            return;
        }
        if (ingameCycleController != null)
        {
            // Damage is sent as Elements with the carpet flag saved earlier; without a cycle
            // controller only the effects run.
            ingameCycleController.DamagingManager.DamageCellPositions(delayedDamageCellPositions, DamageType.Elements, delayedCarpet, false);
        }
    }
}
