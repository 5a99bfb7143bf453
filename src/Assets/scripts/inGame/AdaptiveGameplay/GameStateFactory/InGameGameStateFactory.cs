/*
 * Builds GameState snapshots of the live level for the adaptive gameplay code, and supplies the
 * target-progress functions of the level's required win conditions. The constructor runs
 * InitWinConditions once. It gives each required block condition and then each cell condition a
 * fixed slot, and precomputes that slot's target code and denominator. CreateGameState and
 * GetTargetWinConditionProgresses both index by those slots. CreateGameState reads the grid's
 * current sector and walks each cell's decorated cell and block chains. It packs what it finds
 * into byte and int codes through the GameStateMaps tables. Several of the arrays it fills are
 * assigned on the GameState type rather than the instance, so each call replaces them for every
 * GameState.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.JewelBay.inGame.gridElement.blocks;
using Assets.Scripts.JewelBay.inGame.gridElement.blocks;
using Assets.subProjects.JewelBay.ui.popups.Resources.Popups.MessagePopup.Scripts;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame.gridElement.blocks;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.winCondition.getSomeCell;
using UnityEngine;
using Assets.Modules.PopupManager;
using System;
using System.Collections.Generic;

namespace Assets.scripts.inGame.AdaptiveGameplay.GameStateFactory
{
    public class InGameGameStateFactory : IGameStateFactory
    {
        /// <summary>
        /// Maps each required win condition to its slot index. Block conditions take slots 0 to B-1
        /// and cell conditions follow, so with two block conditions and one cell condition the cell
        /// one is slot 2.
        /// </summary>
        private Dictionary<WinCondition, int> winConditions;
        /// <summary>
        /// Per-slot target codes from GameStateMaps, fixed at construction and cloned onto
        /// GameState on each CreateGameState call.
        /// </summary>
        private byte[] gameStateWinConditions;
        /// <summary>
        /// Per-slot target counts taken from TargetBlockCount or TargetCellCount, parallel to
        /// gameStateWinConditions.
        /// </summary>
        private int[] gameStateWinConditionDenominator;
        /// <summary>
        /// Set when any cell condition's target maps to GameState.CARPET_CONDITION; copied onto
        /// GameState on each snapshot.
        /// </summary>
        private bool haveCarpetCondition;
        private readonly AbstractInGameCycleController inGameCycleController;
        /// <summary>
        /// Read once per snapshot; the value is stored as inGameDuration and passed to each win
        /// condition's f1 and f2.
        /// </summary>
        private readonly Func<float> GetInGameDuration;

        public InGameGameStateFactory(AbstractInGameCycleController inGameCycleController,
            Func<float> GetInGameDuration)
        {
            this.inGameCycleController = inGameCycleController;
            this.GetInGameDuration = GetInGameDuration;
            // Win conditions are read from the controller only here, so CurrentWinConditions must
            // already be filled, and later changes to it are not picked up.
            InitWinConditions();
        }

        /// <summary>
        /// Returns a [slot, 2] table: column 0 holds the condition's f1 and column 1 its f2. These
        /// are the same functions CreateGameState evaluates as the minimum and maximum target
        /// progress. The args parameter is ignored.
        /// </summary>
        public Func<float, float>[,] GetTargetWinConditionProgresses(params object[] args)
        {
            var targetWinConditionSearch = new Func<float, float>[winConditions.Count, 2];
            foreach (var wcIndex in winConditions)
            {
                var wc = wcIndex.Key;
                var index = wcIndex.Value;
                targetWinConditionSearch[index, 0] = wc.winConditionModel.f1;
                targetWinConditionSearch[index, 1] = wc.winConditionModel.f2;
            }

            return targetWinConditionSearch;
        }

        public GameState CreateGameState(params object[] args)
        {
            var grid = (InGameGrid) inGameCycleController.Grid;
            // Callers get null instead of a state when the controller has no grid.
            if (grid == null) return null;

            var gameState = new GameState();
            int w = grid.width;
            int h = grid.height;

            // These arrays are assigned through the GameState type, so every GameState shares them
            // and this call replaces what earlier snapshots saw. The arrays assigned through
            // gameState belong to this instance only.
            GameState.cellType = new byte[GameState.NUM_ROWS, GameState.NUM_COLS];
            gameState.cellDecorator = new int[GameState.NUM_ROWS, GameState.NUM_COLS];
            gameState.blockType = new byte[GameState.NUM_ROWS, GameState.NUM_COLS];
            gameState.blockDecorator = new int[GameState.NUM_ROWS, GameState.NUM_COLS];
            gameState.movesToAction = new byte[GameState.NUM_ROWS, GameState.NUM_COLS];

            GameState.gravityDirections = new int[GameState.NUM_ROWS, GameState.NUM_COLS];
            GameState.gravityFallDirections = new int[GameState.NUM_ROWS, GameState.NUM_COLS];
            GameState.cellBlockedDirections = new byte[GameState.NUM_ROWS, GameState.NUM_COLS];
            GameState.haveCarpetCondition = haveCarpetCondition;

            // Maps each child block of a composite block to its composite, so the per-cell pass
            // below can give a child its own count from CompositionBlocks. Add throws if the same
            // child appears under two composites.
            var tempDictForComposites = new Dictionary<Block, CompositeBlock>();
            var cells = grid.currentSector.allCellPositionList;

            for (int i = cells.Count - 1; i >= 0; --i)
            {
                var cell = cells[i];
                if (cell == null || cell.cell == null || cell.cell.block == null) continue;
                for (Block block = cell.cell.block; block != null; block = block.decoratedBlock)
                {
                    var compBlock = block as CompositeBlock;
                    if (compBlock == null) continue;
                    foreach (var child in compBlock.CompositionBlocks.Keys)
                    {
                        tempDictForComposites.Add(child, compBlock);
                    }
                }
            }

            // Cleared in a separate pass first because the lock pass below ORs bits into
            // neighbouring cells at r-1 and c+1. Clearing inside that column-major loop would wipe
            // the c+1 bits before that column is reached.
            for (int c = 0; c < GameState.NUM_COLS; c++)
            {
                for (int r = 0; r < GameState.NUM_ROWS; r++)
                {
                    GameState.cellBlockedDirections[r, c] = 0;
                }
            }

            // Start positions are copied as sector-local column and row, index for index.
            GameState.startPositions = new GameState.intVec2[grid.currentSector.startCellPositions.Count];
            var additionalStarts = grid.currentSector.startCellPositions;
            for (int i = additionalStarts.Count - 1; i >= 0; --i)
            {
                GameState.startPositions[i].c = additionalStarts[i].currentSectorLocalCol;
                GameState.startPositions[i].r = additionalStarts[i].currentSectorLocalRow;
            }


            // Every slot of the fixed NUM_ROWS by NUM_COLS arrays is zeroed, but only slots inside
            // the grid's width and height are filled, so a smaller grid leaves the rest at zero.
            for (int c = 0; c < GameState.NUM_COLS; c++)
            {
                for (int r = 0; r < GameState.NUM_ROWS; r++)
                {
                    GameState.cellType[r, c] = 0;
                    gameState.cellDecorator[r, c] = 0;
                    gameState.blockType[r, c] = 0;
                    gameState.blockDecorator[r, c] = 0;
                    gameState.movesToAction[r, c] = 0;
                    GameState.gravityDirections[r, c] = 0;
                    GameState.gravityFallDirections[r, c] = 0;
                    if (r >= h || c >= w) continue;

                    var cellPosition = grid.GetCellPositionForced(c, r);
                    GameState.gravityDirections[r, c] = cellPosition.gravityDir;
                    GameState.gravityFallDirections[r, c] = cellPosition.fallDir;

                    if (cellPosition == null) continue;
                    if (cellPosition.cell == null) continue;

                    // A lock bit marks an edge on both cells that share it. Bit 1 of
                    // shuffleLockBit sets 1 here and 2 on the row above; bit 2 sets 8 here and 4
                    // on the next column. With shuffleLockBit 3 at r=2, c=4, this cell gets 9,
                    // (1,4) gets 2 and (2,5) gets 4.
                    if ((cellPosition.shuffleLockBit & 1) != 0)
                    {
                        GameState.cellBlockedDirections[r, c] |= 1;
                        if (r > 0)
                        {
                            GameState.cellBlockedDirections[r - 1, c] |= 2;
                        }
                    }

                    if ((cellPosition.shuffleLockBit & 2) != 0)
                    {
                        GameState.cellBlockedDirections[r, c] |= 8;
                        if (c < 11)
                        {
                            GameState.cellBlockedDirections[r, c + 1] |= 4;
                        }
                    }

                    // Walks the cell and every cell it decorates. The first view found in cellMap
                    // sets the cell type, and a second one only logs a warning, while decorator
                    // codes from all levels are OR-ed together.
                    for (Cell cell = cellPosition.cell; cell != null; cell = cell.decoratedCell)
                    {
                        string cellView = cell.cellModel.View;
                        if (string.IsNullOrEmpty(cellView))
                        {
                            continue;
                        }

                        bool hasMapValFound = false;
                        if (GameStateMaps.cellMap.ContainsKey(cellView))
                        {
                            if (GameState.cellType[r, c] == 0)
                            {
                                GameState.cellType[r, c] = GameStateMaps.cellMap[cell.cellModel.View];
                            }
                            else
                            {
                                Debug.LogWarning(
                                    $"few cells in the place | type:{cell.GetType().Name} view:{cell.cellModel.View ?? "null"} c:{c} r:{r}");
                            }

                            hasMapValFound = true;
                        }

                        if (GameStateMaps.cellDecoratorMap.ContainsKey(cellView))
                        {
                            gameState.cellDecorator[r, c] |= GameStateMaps.cellDecoratorMap[cellView];
                            hasMapValFound = true;
                            // Ice views also OR the cell's life count into the low bits of the
                            // decorator.
                            if (GameStateMaps.iceViews.Contains(cellView))
                            {
                                gameState.cellDecorator[r, c] |= (byte) (cell.lifeCount << 0);
                            }
                        }

                        if (cellView == "ivyCellView")
                        {
                            hasMapValFound = true;
                            gameState.blockDecorator[r, c] |= 1;
                        }

                        if (cell is WallCell)
                        {
                            hasMapValFound = true;
                        }

                        // Bear cells pack their size into the decorator, with height shifted left
                        // 8 and width shifted left 4. Height 2 and width 3 add 512 + 48 = 560.
                        if (cell is BearCell bearCellModel)
                        {
                            BearCellModel bmodel = (BearCellModel) bearCellModel.cellModel;
                            gameState.cellDecorator[r, c] |= bmodel.height << 8;
                            gameState.cellDecorator[r, c] |= bmodel.width << 4;
                            hasMapValFound = true;
                        }

                        // A cell with no mapped code logs a warning, except the four type names
                        // listed, which pass without one.
                        if (!hasMapValFound &&
                            cell.GetType().Name != "BlockGeneratorCell" &&
                            cell.GetType().Name != "BlockCatchCell" &&
                            cell.GetType().Name != "TeleportInCell" &&
                            cell.GetType().Name != "TeleportOutCell")
                        {
                            Debug.LogWarning(
                                $"unknown cell | type:{cell.GetType().Name} view:{cell.cellModel.View ?? "null"} c:{c} r:{r}");
                        }
                    }

                    if (cellPosition.cell.block == null) continue;
                    // Walks the block chain from the top block down. Once a block type is set, a
                    // further block with a blockMap entry ends the walk, so decorators below it
                    // are not read.
                    for (Block block = cellPosition.cell.block; block != null; block = block.decoratedBlock)
                    {
                        string blockView = block.blockModel.View;
                        bool isRecognized = false;
                        if (GameStateMaps.blockMap.ContainsKey(blockView))
                        {
                            if (gameState.blockType[r, c] != 0)
                            {
                                break;
                            }

                            gameState.blockType[r, c] = GameStateMaps.blockMap[block.blockModel.View];
                            isRecognized = true;
                            // For these block type codes, the block's life count becomes the
                            // cell's movesToAction value.
                            if (gameState.blockType[r, c] == 51 ||
                                gameState.blockType[r, c] == 52 ||
                                (gameState.blockType[r, c] >= 70 &&
                                 gameState.blockType[r, c] <= 76) ||
                                gameState.blockType[r, c] == 101 ||
                                gameState.blockType[r, c] == 111)
                            {
                                gameState.movesToAction[r, c] = (byte) block.lifeCount;
                            }
                        }

                        // Life-dependent decorators shift the life count by the mapped bit offset
                        // instead of OR-ing a fixed flag. Jelly's lives go to the cell decorator.
                        if (GameStateMaps.lifeDependentBlockMap.ContainsKey(blockView))
                        {
                            (blockView == "jellyBlockView" ? gameState.cellDecorator : gameState.blockDecorator)[r, c] |=
                                block.lifeCount << GameStateMaps.lifeDependentBlockMap[block.blockModel.View];
                            isRecognized = true;
                        }
                        else if (GameStateMaps.blockDecoratorMap.ContainsKey(blockView))
                        {
                            gameState.blockDecorator[r, c] |= GameStateMaps.blockDecoratorMap[block.blockModel.View];
                            isRecognized = true;
                            if (blockView == "earthBlockView")
                            {
                                gameState.movesToAction[r, c] = (byte) block.lifeCount;
                            }
                        }

                        // Logs an error when the OR-ed decorator sets any bit in this mask, which
                        // the map values are expected never to reach.
                        if ((gameState.blockDecorator[r, c] & -1073741824) != 0)
                        {
                            Debug.LogError("Summary decorator exceeds maximum - something wrong in maps");
                        }

                        // These two views have no map entry but count as known, so they raise no
                        // warning.
                        if (block.blockModel.View == "fireflyBlockView" || block.blockModel.View == "appleBasketView")
                        {
                            isRecognized = true;
                        }

                        if (!isRecognized)
                        {
                            Debug.LogWarning(
                                $"unknown block | type:{block.GetType().Name} view:{block.blockModel.View ?? "null"} c:{c} r:{r}");
                        }

                        // These step overrides run after the map lookups, so a TNT step, a
                        // composite child's count or a crab generator step replaces a
                        // movesToAction set from a life count above. When several apply, the last
                        // one wins.
                        var tnt = block as TNTBlock;
                        if (tnt != null)
                        {
                            gameState.movesToAction[r, c] = (byte) tnt.Step;
                        }

                        CompositeBlock cb;
                        if (tempDictForComposites.TryGetValue(block, out cb))
                        {
                            gameState.movesToAction[r, c] = (byte) cb.CompositionBlocks[block];
                        }

                        var cb2 = block as CrabGeneratorBlock;
                        if (cb2 != null)
                        {
                            gameState.movesToAction[r, c] = (byte) cb2.Step;
                        }
                    }

                    // A cell holding only decorators is resolved here. An earth decorator becomes
                    // the earth block type and its flag is cleared with XOR, which works because
                    // the test just proved the bit set. Any other case is reported as a parse
                    // error popup, only in debug builds with the warning option on.
                    if (gameState.blockType[r, c] == 0 && gameState.blockDecorator[r, c] != 0)
                    {
                        if ((gameState.blockDecorator[r, c] & GameState.EARTH_DECORATOR) != 0)
                        {
                            gameState.blockType[r, c] = GameState.EARTH_BLOCK;
                            gameState.blockDecorator[r, c] ^= GameState.EARTH_DECORATOR;
                        }
                        else if (Debug.isDebugBuild && DebugModel.IsInGameAdaptivityWarningPopupDisplay)
                        {
                            Singleton<Assets.Modules.PopupManager.PopupManager>.Instance
                                .OpenPopup("MessagePopup/jb_MessagePopup",
                                    popup =>
                                    {
                                        ((JbMessagePopup) popup).Setup(
                                            Localization.Get("level_parsing_error"),
                                            Localization.Get("ups"));
                                    });
                        }
                    }
                }
            }

            // Read once so every condition's f1 and f2 are evaluated at the same value.
            float duration = GetInGameDuration();
            gameState.inGameDuration = duration;
            var wcCount = winConditions.Count;
            // Cloned so changes made through GameState do not alter the arrays the factory keeps
            // for later calls.
            GameState.winConditions = (byte[]) gameStateWinConditions.Clone();
            GameState.winConditionDenominator = (int[]) gameStateWinConditionDenominator.Clone();
            gameState.winConditionProgresses = new float[wcCount];
            gameState.winConditionMinTargteProgress = new float[wcCount];
            gameState.winConditionMaxTargteProgress = new float[wcCount];
            foreach (var wcIndex in winConditions)
            {
                var index = wcIndex.Value;
                var wc = wcIndex.Key;
                // A null key stops the build and returns null, after the shared GameState arrays
                // have already been replaced.
                if (wc == null)
                {
                    return null;
                }

                gameState.winConditionProgresses[index] = wc.Progress;
                gameState.winConditionMinTargteProgress[index] = wc.winConditionModel.f1(duration);
                gameState.winConditionMaxTargteProgress[index] = wc.winConditionModel.f2(duration);
            }

            gameState.Fix();
            return gameState;
        }

        /// <summary>
        /// Collects the Required conditions, block ones first, and fixes their slots. A condition
        /// that is not Required, or is neither WinConditionGetSomeBlock nor
        /// WinConditionGetSomeCell, gets no slot.
        /// </summary>
        private void InitWinConditions()
        {
            var blockConditions = new List<WinConditionGetSomeBlock>();
            var cellConditions = new List<WinConditionGetSomeCell>();
            for (int i = 0; i < inGameCycleController.CurrentWinConditions.Count; i++)
            {
                var wc = inGameCycleController.CurrentWinConditions[i];
                var blockWc = wc as WinConditionGetSomeBlock;
                if (blockWc != null && blockWc.winConditionModel.Required)
                {
                    blockConditions.Add(blockWc);
                }
                else
                {
                    var cellWc = wc as WinConditionGetSomeCell;
                    if (cellWc != null && cellWc.winConditionModel.Required)
                    {
                        cellConditions.Add(cellWc);
                    }
                }
            }

            var requiredWCCount = blockConditions.Count + cellConditions.Count;
            gameStateWinConditions = new byte[requiredWCCount];
            gameStateWinConditionDenominator = new int[requiredWCCount];
            winConditions = new Dictionary<WinCondition, int>();
            for (int i = 0; i < blockConditions.Count; i++)
            {
                var winCond = (BlockWinConditionModel) blockConditions[i].winConditionModel;
                BlockModel bmodel = null;
                // Picks the first target block whose view is not cats_octopus; when every target
                // has that view, the last one checked is kept.
                foreach (var targetId in winCond.TargetBlocks)
                {
                    bmodel = inGameCycleController.BlockModelBank.getModelById(targetId) as BlockModel;
                    if (bmodel.View == "cats_octopus") continue;
                    break;
                }
                byte block;
                // An unmapped target gets code 0 and a warning, but still takes a slot and its
                // count.
                if (GameStateMaps.blockWinConditionTargets.ContainsKey(bmodel.View))
                {
                    block = (byte) GameStateMaps.blockWinConditionTargets[bmodel.View];
                }
                else
                {
                    Debug.LogWarning("unknown block wc target");
                    block = 0;
                }

                gameStateWinConditions[i] = block;
                gameStateWinConditionDenominator[i] = winCond.TargetBlockCount;
                winConditions.Add(blockConditions[i], i);
            }

            for (int i = 0; i < cellConditions.Count; i++)
            {
                var winCond = (CellWinConditionModel) cellConditions[i].winConditionModel;
                var cmodel = inGameCycleController.CellModelBank.getModelById(winCond.TargetCell) as CellModel;
                byte cell;
                if (GameStateMaps.cellWinConditionTargets.ContainsKey(cmodel.View))
                {
                    cell = (byte) GameStateMaps.cellWinConditionTargets[cmodel.View];
                }
                else
                {
                    Debug.LogWarning("unknown cell wc target");
                    cell = 0;
                }

                // Cell slots are offset by the block count so both kinds share one index range.
                gameStateWinConditions[i + blockConditions.Count] = cell;
                if (cell == GameState.CARPET_CONDITION)
                {
                    haveCarpetCondition = true;
                }

                gameStateWinConditionDenominator[i + blockConditions.Count] = winCond.TargetCellCount;
                winConditions.Add(cellConditions[i], i + blockConditions.Count);
            }
        }
    }
}
