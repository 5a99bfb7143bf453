/*
 * Grid editing contract for match-3 blocks. It checks whether a cell position can be operated on;
 * swaps, replaces, inserts and destroys blocks; and looks up blocks or cell positions by sets of
 * model ids.
 */
using System.Collections.Generic;
using Assets.scripts.inGame;
using Assets.Scripts.inGame.grid;

namespace Assets.scripts.JewelBay.Helpers
{
    public interface IGridOperationsHelper
    {
        bool IsOperableCellPosition( CellPosition cellPosition );
        void SwapBlocks( CellPosition sourceCellPosition, Block sourceBlock, CellPosition targetceCellPosition, Block targetBlock );
        void ReplaceBlock( CellPosition cellPosition, Block sourceBlock, Block targetBlock );
        /// <summary>
        /// parentBlock defaults to null, so callers may insert a block without naming a parent.
        /// </summary>
        void InsertBlock( CellPosition cellPosition, Block targetBlock, Block parentBlock = null );

        Block FindParentBlock( CellPosition cellPosition, Block block );

        /// <summary>
        /// Returns ints chosen from the model bank, the block model list and the comparison masks;
        /// as a HashSet, a repeated int appears once.
        /// </summary>
        HashSet<int> GetBlocksByMask(
            BlockModelBank blockModelBank,
            List<Assets.modules.Match3InGameModels.Providers.GridElements.blocks.BlockModelProvider> blocks,
            List<BlockModelComparsionMaskProvider> blockModelComparsionMasks );

        void DestroyBlocks( Block block );

        /// <summary>
        /// All three id lookups take isAnyBlock, which defaults to true, and return hash sets, so
        /// repeated results collapse to one entry.
        /// </summary>
        HashSet<CellPosition> GetCellPositionsByBlocksIds( InGameGrid grid, HashSet<int> modelsIds, bool isAnyBlock = true );
        HashSet<Block> GetCellPositionBlocksByIds( CellPosition cellPosition, HashSet<int> modelsIds, bool isAnyBlock = true );
        HashSet<Block> GetBlocksByIds( InGameGrid grid, HashSet<int> modelsIds, bool isAnyBlock = true );


        void CleanUpBlockStack( CellPosition cellPosition );
    }
}
