/*
 * Edits the stacks of blocks held by grid cells and searches the grid for blocks by model id. A
 * cell's stack starts at `cell.block`, and each block's `decoratedBlock` points to the block
 * beneath it. Swap, replace and insert are built from one another: `SwapBlocks` calls
 * `ReplaceBlock` twice, and `ReplaceBlock` uses `FindParentBlock` and `InsertBlock`. Each editing
 * method sets `IsLock` on the positions it touches before the edit and clears it afterwards,
 * through `ProcessGridOperation`. The search methods first turn block models into a set of ids
 * with `GetBlocksByMask`, then match those ids against the whole stack or only the top block of
 * each cell.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame;
using UnityEngine;

namespace Assets.scripts.JewelBay.Helpers {
    public class GridOperationsHelper {
        /// <summary>
        /// A position can be worked on only when the position, its cell and a top block all exist.
        /// </summary>
        public static bool IsOperableCellPosition(CellPosition cellPosition) {
            if (cellPosition != null && cellPosition.cell != null && cellPosition.cell.block != null)
                return true;
            return false;
        }
        
        /// <summary>
        /// Moves sourceBlock into targetBlock's place and targetBlock into sourceBlock's place, and
        /// each cell keeps the blocks that were under the moved ones. Example: source stack A over
        /// X and target stack B over Y, with A and B on top. Afterwards the source cell holds B
        /// over X and the target cell holds A over Y. targetBlock must not be null, because its
        /// decoration is read before anything else.
        /// </summary>
        public static void SwapBlocks(CellPosition sourceCellPosition, Block sourceBlock, CellPosition targetceCellPosition, Block targetBlock) {
            if (sourceCellPosition == null || targetceCellPosition == null)
                return;

            // Both positions are flagged as locked while the swap runs, so code that skips locked
            // positions leaves them alone.
            ProcessGridOperation(true, sourceCellPosition, targetceCellPosition);
            // Detaching the source block first lets the stack under it fall back into the source
            // cell when the source block was the top block there.
            var targetDecoration = targetBlock.decoratedBlock;
            if (sourceCellPosition.cell.block == sourceBlock)
                sourceCellPosition.cell.SetBlock(sourceBlock.decoratedBlock);
            ReplaceBlock(sourceCellPosition, sourceBlock, targetBlock);

            // targetBlock gets its own decoration back while the target stack is rebuilt, then
            // takes the decoration that sourceBlock had, so nothing in either stack is lost.
            var sourceDecoration = targetBlock.decoratedBlock;
            targetBlock.setDecoratedBlock(targetDecoration);
            if (targetceCellPosition.cell.block == targetBlock)
                targetceCellPosition.cell.SetBlock(targetDecoration);
            ReplaceBlock(targetceCellPosition, targetBlock, sourceBlock);
            targetBlock.setDecoratedBlock(sourceDecoration);
            ProcessGridOperation(false, sourceCellPosition, targetceCellPosition);
        }

        /// <summary>
        /// Takes sourceBlock out of the cell's stack and puts targetBlock where it was. When
        /// sourceBlock is not found below the top, the parent is null, so targetBlock is put on top
        /// of the current stack.
        /// </summary>
        public static void ReplaceBlock(CellPosition cellPosition, Block sourceBlock, Block targetBlock) {
            if (cellPosition == null)
                return;

            ProcessGridOperation(true, cellPosition);
            var parentBlock = FindParentBlock(cellPosition, sourceBlock);
            // The parent is linked past sourceBlock first, so InsertBlock then places targetBlock
            // directly over what sourceBlock used to cover.
            if (parentBlock != null)
                parentBlock.setDecoratedBlock(sourceBlock.decoratedBlock);

            InsertBlock(cellPosition, targetBlock, parentBlock);
            ProcessGridOperation(false, cellPosition);
        }

        /// <summary>
        /// With no parent, targetBlock becomes the new top over the whole existing stack. With a
        /// parent, targetBlock goes between the parent and the block that was under it.
        /// </summary>
        public static void InsertBlock(CellPosition cellPosition, Block targetBlock, Block parentBlock = null) {
            if (cellPosition == null)
                return;

            ProcessGridOperation(true, cellPosition);
            // The block that ends up under targetBlock is the current top when there is no parent,
            // and otherwise the parent's current decoration.
            var decoratedBlock = parentBlock == null ? cellPosition.cell.block : parentBlock.decoratedBlock;
            targetBlock.setDecoratedBlock(decoratedBlock);

            if (parentBlock == null)
                cellPosition.cell.SetBlock(targetBlock);
            else
                parentBlock.setDecoratedBlock(targetBlock);
            ProcessGridOperation(false, cellPosition);
        }

        /// <summary>
        /// Walks down from the top and returns the block directly above the given block. It returns
        /// null when the block is the top or is not in the stack. If block is null in a non-empty
        /// cell, it returns the bottom block, whose decoration is null.
        /// </summary>
        public static Block FindParentBlock(CellPosition cellPosition, Block block) {
            Block inspectedBlock = cellPosition.cell.block;
            while (inspectedBlock != null) {
                if (inspectedBlock.decoratedBlock == block)
                    return inspectedBlock;
                inspectedBlock = inspectedBlock.decoratedBlock;
            }
            return null;
        }
                
        /// <summary>
        /// Returns the union of the ids of every bank model matching any of the given models.
        /// </summary>
        public static HashSet<int> GetBlocksByMask(BlockModelBank blockModelBank, List<BlockModel> blocks, List<BlockModelComparsionMaskProvider> blockModelComparsionMasks) {
            var blocksIds = new HashSet<int>();
            for (int i = 0; i < blocks.Count; i++) {
                // A mask is used only when the mask list is non-null, has at least as many entries
                // as blocks, and has a non-null entry at the same index. For example, 3 blocks
                // with only 2 masks means every lookup runs with a null mask.
                var blockModelComparsionMask = blockModelComparsionMasks == null || blockModelComparsionMasks.Count < blocks.Count || blockModelComparsionMasks[i] == null
                    ? null : blockModelComparsionMasks[i].GetModel(typeof(BlockModelComparsionMask)) as BlockModelComparsionMask;
                var models = blockModelBank.GetBlockModelsFromBank(blocks[i], blockModelComparsionMask);
                var ids = new List<int>();
                for (int j = 0; j < models.Count; j++)
                    ids.Add(models[j].Id);
                blocksIds.UnionWith(ids);
            }
            return blocksIds;
        }

        /// <summary>
        /// Only unlocked positions of the current sector are scanned. Without a current sector the
        /// result is an empty set.
        /// </summary>
        public static HashSet<CellPosition> GetCellPositionsByBlocksIds(InGameGrid grid, HashSet<int> modelsIds, bool isAnyBlock) {
            var cellPositionRes = new HashSet<CellPosition>();
            if (grid.currentSector == null)
                return cellPositionRes;
            var cel = grid.currentSector.unlockedCellPositionList;
            for (int i = cel.Count - 1; i >= 0; i--) {
                var blocks = GetCellPositionBlocksByIds(cel[i], modelsIds, isAnyBlock);
                if (blocks.Count > 0)
                    cellPositionRes.Add(cel[i]);
            }
            return cellPositionRes;
        }

        /// <summary>
        /// When isAnyBlock is true, every block in the stack is matched. Otherwise only the top
        /// block is checked, and it needs a non-null model.
        /// </summary>
        public static HashSet<Block> GetCellPositionBlocksByIds(CellPosition cellPosition, HashSet<int> modelsIds, bool isAnyBlock = true) {
            var blocksRes = new HashSet<Block>();
            if (IsOperableCellPosition(cellPosition)) {
                if (isAnyBlock) {
                    Block inspectedBlock = cellPosition.cell.block;
                    while (inspectedBlock != null) {
                        if (modelsIds.Contains(inspectedBlock.blockModel.Id)) {
                            blocksRes.Add(inspectedBlock);
                        }
                        inspectedBlock = inspectedBlock.decoratedBlock;
                    }
                }
                else {
                    if (cellPosition.cell.block != null && cellPosition.cell.block.blockModel != null && modelsIds.Contains(cellPosition.cell.block.blockModel.Id))
                        blocksRes.Add(cellPosition.cell.block);
                }
            }
            return blocksRes;
        }

        /// <summary>
        /// Scans all positions of the current sector, locked or not, and collects each matching
        /// block. isAnyBlock decides whether whole stacks or only top blocks are looked at.
        /// </summary>
        public static HashSet<Block> GetBlocksByIds(InGameGrid grid, HashSet<int> modelsIds, bool isAnyBlock = true) {
            var blocksRes = new HashSet<Block>();
            var cel = grid.currentSector.allCellPositionList;
            for (int i = cel.Count - 1; i >= 0; i--) {
                var blocks = GetCellPositionBlocks(cel[i], isAnyBlock);
                for (int j = 0; j < blocks.Count; j++) {
                    var block = blocks[j];
                    if (modelsIds.Contains(block.blockModel.Id)) {
                        blocksRes.Add(block);
                    }
                }
            }
            return blocksRes;
        }

        /// <summary>
        /// Keeps the top block and calls destroySelf(false) on every block beneath it.
        /// </summary>
        public static void CleanUpBlockStack(CellPosition cellPosition) {
            if (cellPosition == null || cellPosition.cell == null || cellPosition.cell.block == null)
                return;

            ProcessGridOperation(true, cellPosition);
            // Starts below the top, so the top block survives. The link to the next block is read
            // after each destroySelf call.
            Block curBlock = cellPosition.cell.block.decoratedBlock;
            while (curBlock != null) {
                curBlock.destroySelf(false);
                curBlock = curBlock.decoratedBlock;
            }
            ProcessGridOperation(false, cellPosition);
        }

        /// <summary>
        /// Returns the whole stack from top to bottom, or only the top block. A position that is
        /// not operable gives an empty list.
        /// </summary>
        private static List<Block> GetCellPositionBlocks(CellPosition cellPosition, bool isAnyBlock) {
            var res = new List<Block>();
            if (!IsOperableCellPosition(cellPosition)) {
                return res;
            }
            if (isAnyBlock) {
                Block inspectedBlock = cellPosition.cell.block;
                while (inspectedBlock != null) {
                    res.Add(inspectedBlock);
                    inspectedBlock = inspectedBlock.decoratedBlock;
                }
            }
            else {
                res.Add(cellPosition.cell.block);
            }
            return res;
        }
        
        /// <summary>
        /// IsLock is a plain flag set to the given value on every position passed, whether there is
        /// one position or two.
        /// </summary>
        private static void ProcessGridOperation(bool lockElements, params CellPosition[] cellPositions) {
            for (int i = 0; i < cellPositions.Length; i++) {
                var cellPosition = cellPositions[i];
                cellPosition.IsLock = lockElements;
            }
        }
    }
}
