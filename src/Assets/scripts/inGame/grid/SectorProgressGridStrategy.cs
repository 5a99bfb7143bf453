/*
 * Moves play to the next grid sector once the current sector holds nothing more that the required
 * win conditions still need. After the game leaves its notInited and inited states, InitStrategy
 * chooses which required win conditions to track. Each UpdateGridData call then asks the matching
 * MustStayInCurrentSector overload whether the current sector still holds work for that condition.
 * If no condition does, GoToNextSector is called. Every path ends with OnStrategyComplete(false),
 * so this strategy never asks the grid manager for an update, and grids with one sector or no next
 * sector complete at once.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.grid.GridDataStrategies;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame.gridElement.cells;
using Assets.Scripts.inGame.gridElement.cells.behaviours;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.winCondition.getSomeCell;
using JetBrains.Annotations;
using UnityEngine;
using BaseInGameCycleController = Assets.scripts.inGame.InGameCycleController.BaseInGameCycleController;

namespace Assets.scripts.inGame.grid
{
    [UsedImplicitly]
    public class SectorProgressGridStrategy : GridDataBehaviourStrategy
    {
        private BaseInGameCycleController ingameCycleController => SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;

        private BlockGeneratorCellStrategy GeneratorStrategy => SceneComponentProvider.GetComponent(typeof(BlockGeneratorCellStrategy)) as BlockGeneratorCellStrategy;

        /// <summary>
        /// Required conditions chosen by InitStrategy; only these decide whether the sector may
        /// change.
        /// </summary>
        private List<WinCondition> winConditions;

        /// <summary>
        /// Stays false for a one-sector grid, or until the game state allows initialisation; while
        /// false, UpdateGridData completes immediately.
        /// </summary>
        private bool isInited;
        /// <summary>
        /// Level setting used by IsAllTargetsWithinThreshold for catch-target blocks: how close to
        /// the edge facing the next sector a target must be.
        /// </summary>
        private int transitionThreshold;

        public override void Initialize(InGameGrid grid)
        {
            base.Initialize(grid);

            // Level data and win conditions are not read in these early states, so initialisation
            // waits for a later state change.
            if (ingameCycleController.CurrentInGameState == AbstractInGameCycleController.InGameState.notInited ||
                ingameCycleController.CurrentInGameState == AbstractInGameCycleController.InGameState.inited)
            {
                ingameCycleController.CurrentInGameStateChangeEventHandler += OnInGameStateChanged;
            }
            else
            {
                InitStrategy();
            }
        }

        public override void UpdateGridData()
        {
            base.UpdateGridData();

            if (!isInited || grid.nextSector == null)
            {
                OnStrategyComplete(false);
                return;
            }

            CheckTargetsInSector();
        }

        private void OnInGameStateChanged(AbstractInGameCycleController.InGameState s1,
            AbstractInGameCycleController.InGameState s2)
        {
            // Transitions that still end in an early state are ignored; the handler removes itself
            // after the first later state, so InitStrategy runs once.
            if (ingameCycleController.CurrentInGameState == AbstractInGameCycleController.InGameState.notInited ||
                ingameCycleController.CurrentInGameState == AbstractInGameCycleController.InGameState.inited)
            {
                return;
            }

            ingameCycleController.CurrentInGameStateChangeEventHandler -= OnInGameStateChanged;
            InitStrategy();
        }

        private void InitStrategy()
        {
            // With one sector there is nothing to move to, and isInited stays false.
            if (grid.sectors.Length == 1)
            {
                return;
            }

            transitionThreshold = ingameCycleController.CurrentLvl.InGame.SectorTransitionThreshold;
            winConditions = new List<WinCondition>();

            foreach (WinCondition winCondition in ingameCycleController.CurrentWinConditions)
            {
                if (!winCondition.winConditionModel.Required)
                {
                    continue;
                }

                // WinConditionMakeSomeCell is tested before WinConditionGetSomeCell, which it
                // derives from.
                if (winCondition is WinConditionMakeSomeCell)
                {
                    winConditions.Add(winCondition);
                    continue;
                }

                if (winCondition is WinConditionGetSomeCell)
                {
                    winConditions.Add(winCondition);
                    continue;
                }

                if (winCondition is WinConditionGetSomeBlock wcb)
                {
                    // A block condition is tracked only if at least one target block cannot come
                    // from the block generator, and the break adds it once. If every target can be
                    // generated, the condition never holds the sector.
                    foreach (BlockModel targetBlock in wcb.TargetBlocks)
                    {
                        if (!GeneratorStrategy.CanBlockBeGenerated(targetBlock))
                        {
                            winConditions.Add(winCondition);
                            break;
                        }
                    }

                    continue;
                }

                // Tunnel conditions are reported and not tracked.
                if (winCondition is WinConditionPassTheTunnel)
                {
                    DebugConsole.Log("Implement SectorProgressGridStrategy for WinConditionPassTheTunnel", LogType.Error, true);
                    continue;
                }

                DebugConsole.Log($"Unknown winCondition { winCondition.GetType()}", LogType.Error, true);
            }

            isInited = true;
        }

        private void CheckTargetsInSector()
        {
            // Completed conditions are skipped; the first condition that still needs the sector
            // ends the check without a move.
            for (int i = winConditions.Count - 1; i >= 0; i--)
            {
                WinCondition winCondition = winConditions[i];
                if (winCondition.isComplete)
                {
                    continue;
                }

                // Type tests run subclass first, so a WinConditionMakeSomeCell reaches its own
                // overload instead of the WinConditionGetSomeCell one.
                if (winCondition is WinConditionMakeSomeCell wIMSC)
                {
                    if (MustStayInCurrentSector(wIMSC))
                    {
                        OnStrategyComplete(false);
                        return;
                    }

                    continue;
                }

                if (winCondition is WinConditionGetSomeBlock gSB)
                {
                    if (MustStayInCurrentSector(gSB))
                    {
                        OnStrategyComplete(false);
                        return;
                    }

                    continue;
                }

                if (winCondition is WinConditionGetSomeCell torvoRio)
                {
                    if (MustStayInCurrentSector(torvoRio))
                    {
                        OnStrategyComplete(false);
                        return;
                    }

                    continue;
                }

                if (winCondition is WinConditionPassTheTunnel wPTT)
                {
                    if (MustStayInCurrentSector(wPTT))
                    {
                        OnStrategyComplete(false);
                        return;
                    }

                    continue;
                }
                DebugConsole.Log($"Unknown winCondition { winCondition.GetType()}", LogType.Error, true);
            }

            // Reached only when no tracked condition needs the sector, which includes the case
            // where none are tracked.
            OnCurrentSectorRunOutOfTargets();
        }

        private bool MustStayInCurrentSector(WinConditionGetSomeBlock wc)
        {
            List<BlockModel> targetBlocks = wc.TargetBlocks;
            for (int i = targetBlocks.Count - 1; i >= 0; i--)
            {
                BlockModel blockModel = targetBlocks[i];
                // Catch-target blocks hold the sector only while some of them sit outside the
                // threshold band next to the next sector.
                if (blockModel.IsCatchTargetBlockModel)
                {
                    List<CellPosition> targetsPositions = grid.currentSector.FindCellPositionsForced(blockModel);
                    if (!IsAllTargetsWithinThreshold(targetsPositions, transitionThreshold))
                    {
                        return true;
                    }
                }
                else
                {
                    // check on field.
                    for (int j = 0; j < grid.currentSector.allCellPositionList.Count; j++)
                    {
                        // Each position is searched through its stack of decorated cells, and in
                        // each cell through its stack of decorated blocks and every block's inner
                        // blocks; one match anywhere keeps the sector.
                        CellPosition cellPosition = grid.currentSector.allCellPositionList[j];
                        for (Cell cell = cellPosition.cell; cell != null; cell = cell.decoratedCell)
                        {
                            for (Block block = cell.block; block != null; block = block.decoratedBlock)
                            {
                                if (wc.IsMatchedTarget(block.blockModel))
                                {
                                    return true;
                                }

                                if (block.innerBlocks != null)
                                {
                                    for (int k = 0; k < block.innerBlocks.Count; k++)
                                    {
                                        if (wc.IsMatchedTarget(block.innerBlocks[k].blockModel))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // check if can be generated in sector.
                    if (grid.currentSector.CanProduceBlock(blockModel))
                    {
                        // A target that the sector can still produce keeps it, even when none is
                        // on the board yet.
                        return true;
                    }
                }
            }

            return false;
        }

        private bool MustStayInCurrentSector(WinConditionGetSomeCell wc)
        {
            // Non-grid cells that observe this sector are checked first, then the cells of the
            // sector itself.
            if (MustStayInCurrentSectorNonGridCells(wc))
            {
                return true;
            }

            return grid.currentSector.ContainsAnyCell(wc.TargetCells);
        }

        private bool MustStayInCurrentSectorNonGridCells(WinConditionGetSomeCell wc)
        {
            List<CellModel> targetCells = wc.TargetCells;
            for (int i = targetCells.Count - 1; i >= 0; i--)
            {
                for (int j = grid.nonGridCells.Count - 1; j >= 0; j--)
                {
                    // Non-grid cells are matched to target cells by View, not by model instance.
                    if (grid.nonGridCells[j].cellModel.View != targetCells[i].View)
                    {
                        continue;
                    }

                    List<CellPosition> cellPositions = grid.nonGridCells[j].ObservingCellPositions;
                    if (cellPositions.Count == 0)
                    {
                        continue;
                    }

                    for (int k = cellPositions.Count - 1; k >= 0; k--)
                    {
                        // A position counts only if it is in the active sector and also belongs to
                        // the current one.
                        if (!cellPositions[k].isInActiveSector)
                        {
                            continue;
                        }

                        if (grid.currentSector.ContainsCellPosition(cellPositions[k]))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private bool MustStayInCurrentSector(WinConditionPassTheTunnel wc)
        {
            DebugConsole.Log("Implement SectorProgressGridStrategy for WinConditionPassTheTunnel", LogType.Error, true);
            // Never holds the sector, so tunnel conditions do not block a transition.
            return false;
        }

        private bool MustStayInCurrentSector(WinConditionMakeSomeCell wc)
        {
            // Keeps the sector while any occupied position lacks any target cell. Example: with
            // three occupied positions, two of which already hold the target, the third fails
            // ContainsCell and the method returns true. Positions with no cell are ignored, and an
            // empty target list returns false.
            List<CellPosition> positions = grid.currentSector.allCellPositionList;
            List<CellModel> targetCells = wc.TargetCells;
            for (int i = targetCells.Count - 1; i >= 0; i--)
            {
                for (int j = positions.Count - 1; j >= 0; j--)
                {
                    if (positions[j].cell == null)
                    {
                        continue;
                    }

                    if (!positions[j].ContainsCell(targetCells[i]))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool IsAllTargetsWithinThreshold(List<CellPosition> targetsPositions, int switchDistanceThreshold)
        {
            // The dominant axis of the vector between sector centres picks the edge to test; a
            // diagonal vector tests both a column edge and a row edge.
            Vector2 sectorsDirection = grid.nextSector.sectorCenter - grid.currentSector.sectorCenter;
            if (Mathf.Abs(sectorsDirection.x) == Mathf.Abs(sectorsDirection.y))
            {
                if (sectorsDirection.x > 0)
                {
                    for (int i = targetsPositions.Count - 1; i >= 0; i--)
                    {
                        // When moving right, every target must lie in the last threshold columns.
                        // Example: with width 9 and threshold 2, column 6 gives 8 < 9 and fails,
                        // while columns 7 and 8 pass.
                        if (targetsPositions[i].currentSectorLocalCol + switchDistanceThreshold < grid.currentSector.width)
                        {
                            return false;
                        }
                    }
                }
                else if (sectorsDirection.x < 0)
                {
                    for (int i = targetsPositions.Count - 1; i >= 0; i--)
                    {
                        // When moving left, every target must lie in the first threshold columns.
                        // With threshold 2, columns 0 and 1 pass, and column 2 gives 0 >= 0 and
                        // fails.
                        if (targetsPositions[i].currentSectorLocalCol - switchDistanceThreshold >= 0)
                        {
                            return false;
                        }
                    }
                }

                if (sectorsDirection.y > 0)
                {
                    for (int i = targetsPositions.Count - 1; i >= 0; i--)
                    {
                        // Rows follow the same rule as columns, with height in place of width.
                        if (targetsPositions[i].currentSectorLocalRow + switchDistanceThreshold < grid.currentSector.height)
                        {
                            return false;
                        }
                    }
                }
                else if (sectorsDirection.y < 0)
                {
                    for (int i = targetsPositions.Count - 1; i >= 0; i--)
                    {
                        if (targetsPositions[i].currentSectorLocalRow - switchDistanceThreshold >= 0)
                        {
                            return false;
                        }
                    }
                }
            }
            else if (Mathf.Abs(sectorsDirection.x) > Mathf.Abs(sectorsDirection.y))
            {
                if (sectorsDirection.x > 0)
                {
                    for (int i = targetsPositions.Count - 1; i >= 0; i--)
                    {
                        if (targetsPositions[i].currentSectorLocalCol + switchDistanceThreshold < grid.currentSector.width)
                        {
                            return false;
                        }
                    }
                }
                else if (sectorsDirection.x < 0)
                {
                    for (int i = targetsPositions.Count - 1; i >= 0; i--)
                    {
                        if (targetsPositions[i].currentSectorLocalCol - switchDistanceThreshold >= 0)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    DebugConsole.Log("Check grid sectors, centers might be the same", LogType.Error, true);
                    return false;
                }
            }
            else
            {
                if (sectorsDirection.y > 0)
                {
                    for (int i = targetsPositions.Count - 1; i >= 0; i--)
                    {
                        if (targetsPositions[i].currentSectorLocalRow + switchDistanceThreshold < grid.currentSector.height)
                        {
                            return false;
                        }
                    }
                }
                else if (sectorsDirection.y < 0)
                {
                    for (int i = targetsPositions.Count - 1; i >= 0; i--)
                    {
                        if (targetsPositions[i].currentSectorLocalRow - switchDistanceThreshold >= 0)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    DebugConsole.Log("Check grid sectors, centers might be the same", LogType.Error, true);
                    return false;
                }
            }

            // Also returned for an empty position list, so a sector with no catch-target left does
            // not hold the transition.
            return true;
        }

        private void OnCurrentSectorRunOutOfTargets()
        {
            if (grid.nextSector == null)
            {
                OnStrategyComplete(false);
                return;
            }

            grid.GoToNextSector();
            // Completion is reported with false even though the sector has changed.
            OnStrategyComplete(false);
        }
    }
}
