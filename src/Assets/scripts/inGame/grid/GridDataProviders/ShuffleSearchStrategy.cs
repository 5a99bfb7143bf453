/*
 * Tests a swap without moving any block. A small override map tells the connected-component finder
 * that each of the two cells holds the other's block. The figure selector is then asked whether
 * either resulting component forms a figure. The result lists the cells whose blocks make up the
 * figure as they stand before the swap. Awake needs ShuffleInGameCycleController to be available
 * from SceneComponentProvider, since both the selector and the finder come from it.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.shuffle;
using Assets.Scripts.inGame.grid;
using InGame;
using UnityEngine;
using GridSector = InGame.GridSector;
using Assets.scripts.inGame.InGameCycleController;

namespace Assets.scripts.inGame.grid.GridDataProviders
{
    public class ShuffleSearchStrategy : BaseShuffleSearchStrategy
    {
        private IShuffleFigureSelector figureSelector;

        private GridConnectedComponentFinder ccFinder;
        /// <summary>
        /// Maps a cell's sector-local ID to the linkBit the finder should see there. It is reused
        /// across calls and cleared at the start of each.
        /// </summary>
        private Dictionary<int, int> cellPosContent = new Dictionary<int, int>(2);
        
        private ShuffleInGameCycleController shuffleInGameCycleController
        {
            // The controller is looked up on every access, and no reference is kept.
            get { return (ShuffleInGameCycleController) SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)); }
        }
        
        private void Awake()
        {
            figureSelector = shuffleInGameCycleController.CreateFigureSelector();
            ccFinder = new GridConnectedComponentFinder(shuffleInGameCycleController.Grid);
        }

        public override ShuffleDescription SearchShuffle(GridSector sector, CellPosition sourceCell, CellPosition targetCell)
        {
            // Any missing position, cell or block on either side means no description.
            if (targetCell == null || targetCell.cell == null || targetCell.cell.block == null || sourceCell == null || sourceCell.cell == null || sourceCell.cell.block == null)
            {
                return null;
            }

            cellPosContent.Clear();
            // The contents are crossed over: the source is read as holding the target's block, and
            // the target as holding the source's.
            cellPosContent[sourceCell.currentSectorLocalID] = targetCell.cell.block.linkBit;
            cellPosContent[targetCell.currentSectorLocalID] = sourceCell.cell.block.linkBit;

            ShuffleDescription outputShuffle = null;

            var sourceCc = ccFinder.GetBlockConnectedComponent(sourceCell.currentSectorLocalCol, sourceCell.currentSectorLocalRow, sector, cellPosContent);

            if (sourceCc.length > 0)
            {
                // The selector receives the component's cellPositions, limited to the range 0 to
                // length.
                IShuffleFigure figure = figureSelector.findShuffleFigure(sourceCc.cellPositions, 0, sourceCc.length);
                if (figure != null)
                {
                    var cellPositions = new HashSet<CellPosition>(figure.cellPositions);
                    // The figure includes the source position, where the target's block would
                    // land. The chain names where that block sits now, so sourceCell is replaced
                    // by targetCell. For example, figure {S, A, B} becomes chain {T, A, B}.
                    cellPositions.Remove(sourceCell);
                    cellPositions.Add(targetCell);

                    outputShuffle = new ShuffleDescription(sourceCell, targetCell, cellPositions, false);
                    outputShuffle.FigureWithSourceCellPosition = figure;
                }
            }
            
            var targetCc = ccFinder.GetBlockConnectedComponent(targetCell.currentSectorLocalCol, targetCell.currentSectorLocalRow, sector, cellPosContent);
            if (targetCc.length > 0)
            {
                IShuffleFigure figure = figureSelector.findShuffleFigure(targetCc.cellPositions, 0, targetCc.length);
                if (figure != null)
                {
                    // Only the target side has a figure here, so the same replacement is made with
                    // the roles reversed.
                    if (outputShuffle == null)
                    {
                        var cellPositions = new HashSet<CellPosition>(figure.cellPositions);
                        cellPositions.Remove(targetCell);
                        cellPositions.Add(sourceCell);
                        
                        outputShuffle = new ShuffleDescription(sourceCell, targetCell, cellPositions, false);
                    }
                    else
                    {
                        // When both sides form figures, the target figure's cells are appended to
                        // the existing chain in reverse order, with targetCell again written as
                        // sourceCell.
                        var cellPositions = figure.cellPositions; 
                        for (int i = cellPositions.Count - 1; i >= 0; --i)
                        {
                            CellPosition cp = cellPositions[i];

                            if (cp == targetCell)
                            {
                                outputShuffle.ShuffleChain.Add(sourceCell);
                            }
                            else
                            {
                                outputShuffle.ShuffleChain.Add(cp);
                            }
                        }
                    }

                    // This is set whenever the target side forms a figure, in either branch.
                    outputShuffle.FigureWithTargetCellPosition = figure;
                }
            }
            
            // Null when neither component forms a figure.
            return outputShuffle;
        }
    }
}
