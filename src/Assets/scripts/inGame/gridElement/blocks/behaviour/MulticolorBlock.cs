/*
 * A multicolor block that, when hit by autocomplete or boost damage, tries to fire a shuffle combo
 * instead of taking normal damage. GetDmgCellPositions and GetSubCellPosDmgController run the same
 * search. First each orthogonal neighbour is tried as a combo partner, then the least common of
 * six colour views in the current sector. Once a combo is activated they return null; otherwise
 * they defer to Block. The combo factory and grid come from the scene's
 * ShuffleInGameCycleController, looked up on every access.
 */
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.shuffle.shuffleCombo;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame.blockChain;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.inGame.gridElement.blocks.behaviour
{
    public class MulticolorBlock : Block
    {

        private MulticolorAndColorComboFactorySelector multicolorAndColorComboFactorySelector
        {
            get { return SceneComponentProvider.GetComponent(typeof(MulticolorAndColorComboFactorySelector)) as MulticolorAndColorComboFactorySelector; ; }
        }

        /// <summary>
        /// Fetched again on each access; the as cast gives null if the component is not a
        /// ShuffleInGameCycleController.
        /// </summary>
        private ShuffleInGameCycleController ingameCycleController
        {
            get { return SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)) as ShuffleInGameCycleController; }
        }

        public override void setBlockModel(BlockModel blockModel)
        {
            base.setBlockModel(blockModel);

            // Logs a warning on each model assignment and then overwrites delayAfterDamage, so any
            // inspector value for that field does not survive setBlockModel.
            DebugConsole.Log("Set delayAfterDamage inspector field of multicolor", LogType.Warning, true);
            delayAfterDamage = 1f;
        }

        /// <summary>
        /// Returns null once a combo has been activated, instead of a list of positions; in every
        /// other case it returns the base result.
        /// </summary>
        public override List<CellPosition> GetDmgCellPositions(CellPosition myCellPos, bool makeCarpet, DamageType damageSourceType)
        {
            InGameGrid grid = ingameCycleController.Grid;

            if (damageSourceType == DamageType.AutoComplete || damageSourceType == DamageType.Boost)
            {
                int count;
                // count says how many entries of the returned array are valid, so the loop reads
                // only the first count entries.
                CellPosition[] orthogonalNearCellPositions = grid.GetOrthogonalNeighbourCellPositions(myCellPos, out count);
                int iter = 0;
                while (iter < count)
                {
                    // Neighbours are tried in array order and the first pair the factory accepts
                    // wins; a null result means that pair forms no combo.
                    AbstractShuffleCombo comboByColors = ingameCycleController._shuffleComboFactory.CreateCombos(myCellPos, orthogonalNearCellPositions[iter]);
                    if (comboByColors != null)
                    {
                        comboByColors.Activate(ingameCycleController.Grid);
                        return null;
                    }
                    iter++;
                }

                //если не появился комбо, находим колоры, которые встречаются на поле, и выбираем тот, которого меньше всего
                Dictionary<string, int> colorsFoundOnGrid = new Dictionary<string, int>() {
                    { "yellowBlock", 0 },
                    { "greenBlock",  0 },
                    { "redBlock",    0 },
                    { "blueBlock",   0 },
                    { "purpleBlock", 0 },
                    { "cyanBlock",   0 }
                };
                // Both maps share the same six keys, so every view counted in colorsFoundOnGrid
                // also gets a cell recorded here.
                Dictionary<string, CellPosition> colorToCellPos = new Dictionary<string, CellPosition>() {
                    { "yellowBlock", null },
                    { "greenBlock",  null },
                    { "redBlock",    null },
                    { "blueBlock",   null },
                    { "purpleBlock", null },
                    { "cyanBlock",   null }
                };

                List<CellPosition> cellPositions = grid.currentSector.allCellPositionList;
                // Scanning backwards means each later write overwrites the earlier one, so
                // colorToCellPos ends up holding the lowest-index cell of each colour.
                for (int i = cellPositions.Count - 1; i >= 0; i--)
                {
                    CellPosition cp = cellPositions[i];
                    // Null positions, positions without a cell and locked positions are skipped,
                    // so their blocks neither count nor become combo partners.
                    if (cp == null || cp.cell == null || cp.IsLock)
                    {
                        continue;
                    }
                    if (cp.cell.block != null && colorsFoundOnGrid.ContainsKey(cp.cell.block.blockModel.View))
                    {
                        colorsFoundOnGrid[cp.cell.block.blockModel.View]++;
                        colorToCellPos[cp.cell.block.blockModel.View] = cp;
                    }
                }
                string minColorBlockView = "yellowBlock";
                int minColorCount = int.MaxValue;
                foreach (var colorData in colorsFoundOnGrid)
                {
                    // Colours absent from the sector, with count 0, are ignored; for example,
                    // yellow 4, green 2 and all others 0 selects green with minColorCount 2.
                    if (colorData.Value > 0 && colorData.Value < minColorCount)
                    {
                        minColorCount = colorData.Value;
                        minColorBlockView = colorData.Key;
                    }
                }
                // minColorCount stays at int.MaxValue only when none of the six colours was found,
                // so the yellowBlock default is never looked up without a recorded cell.
                if (minColorCount < int.MaxValue)
                {
                    // Only the single rarest colour is tried; if the factory rejects that pair,
                    // the method falls back to base damage.
                    AbstractShuffleCombo combo = ingameCycleController._shuffleComboFactory.CreateCombos(myCellPos, colorToCellPos[minColorBlockView]);
                    if (combo != null)
                    {
                        combo.Activate(ingameCycleController.Grid);
                        return null;
                    }
                }
            }
            return base.GetDmgCellPositions(myCellPos, makeCarpet, damageSourceType);
        }

        /// <summary>
        /// Mirrors GetDmgCellPositions but reads the damage type from the controller and searches
        /// the grid parameter, while activation uses the cycle controller's Grid.
        /// </summary>
        public override List<CellPositionDamagingController> GetSubCellPosDmgController(CellPositionDamagingControllerFactory cpDmgControllerFactoy, CellPositionDamagingController cpDmgController, CellPosition myCellPos, InGameGrid grid, bool makeCarpet)
        {
            if (cpDmgController.DamageSourceType == DamageType.AutoComplete || cpDmgController.DamageSourceType == DamageType.Boost)
            {
                int count;
                CellPosition[] orthogonalNearCellPositions = grid.GetOrthogonalNeighbourCellPositions(myCellPos, out count);
                int iter = 0;
                while (iter < count)
                {
                    AbstractShuffleCombo comboByColors = ingameCycleController._shuffleComboFactory.CreateCombos(myCellPos, orthogonalNearCellPositions[iter]);
                    if (comboByColors != null)
                    {
                        comboByColors.Activate(ingameCycleController.Grid);
                        return null;
                    }
                    iter++;
                }

                //если не появился комбо, находим колоры, которые встречаются на поле, и выбираем тот, которого меньше всего
                Dictionary<string, int> colorsFoundOnGrid = new Dictionary<string, int>() {
                    { "yellowBlock", 0 },
                    { "greenBlock",  0 },
                    { "redBlock",    0 },
                    { "blueBlock",   0 },
                    { "purpleBlock", 0 },
                    { "cyanBlock",   0 }
                };
                Dictionary<string, CellPosition> colorToCellPos = new Dictionary<string, CellPosition>() {
                    { "yellowBlock", null },
                    { "greenBlock",  null },
                    { "redBlock",    null },
                    { "blueBlock",   null },
                    { "purpleBlock", null },
                    { "cyanBlock",   null }
                };

                List<CellPosition> cellPositions = grid.currentSector.allCellPositionList;
                // Same backward scan, so again the lowest-index cell per colour is kept.
                for (int i = cellPositions.Count - 1; i >= 0; i--)
                {
                    CellPosition cp = cellPositions[i];
                    if (cp == null || cp.cell == null || cp.IsLock)
                    {
                        continue;
                    }
                    if (cp.cell.block != null && colorsFoundOnGrid.ContainsKey(cp.cell.block.blockModel.View))
                    {
                        colorsFoundOnGrid[cp.cell.block.blockModel.View]++;
                        colorToCellPos[cp.cell.block.blockModel.View] = cp;
                    }
                }
                string minColorBlockView = "yellowBlock";
                int minColorCount = int.MaxValue;
                foreach (var colorData in colorsFoundOnGrid)
                {
                    if (colorData.Value > 0 && colorData.Value < minColorCount)
                    {
                        minColorCount = colorData.Value;
                        minColorBlockView = colorData.Key;
                    }
                }
                if (minColorCount < int.MaxValue)
                {
                    AbstractShuffleCombo combo = ingameCycleController._shuffleComboFactory.CreateCombos(myCellPos, colorToCellPos[minColorBlockView]);
                    if (combo != null)
                    {
                        combo.Activate(ingameCycleController.Grid);
                        return null;
                    }
                }
            }
            // Reached for other damage types, or when no combo was activated.
            return base.GetSubCellPosDmgController(cpDmgControllerFactoy, cpDmgController, myCellPos, grid, makeCarpet);
        }
    }

}
