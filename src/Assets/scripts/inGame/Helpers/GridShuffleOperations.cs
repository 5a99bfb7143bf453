/*
 * Decides whether two cell positions may be swapped. Both must be operable and hold a dynamic
 * block that is not UnShufflable, and the pair must pass WillShuffle and WillLink.
 */
using Assets.scripts.JewelBay.Helpers;
using UnityEngine;

namespace Assets.scripts.inGame.Helpers
{
    public class GridShuffleOperations : MonoBehaviour
    {
        [SerializeField] private GridOperationsHelper _gridOperationsHelper;
        
        public bool IsShuffleAvailable(CellPosition sourceCellPosition, CellPosition targetCellPosition)
        {
            return ValidateShuffleCellPosition(sourceCellPosition) && ValidateShuffleCellPosition(targetCellPosition) &&
                   sourceCellPosition.WillShuffle(targetCellPosition) && sourceCellPosition.WillLink(targetCellPosition);
        }

        public bool ValidateShuffleCellPosition(CellPosition cellPosition)
        {
            // IsOperableCellPosition is checked first, so the block's flags are read only after it
            // passes.
            return GridOperationsHelper.IsOperableCellPosition(cellPosition) && cellPosition.cell.block.@dynamic && !cellPosition.cell.block.UnShufflable;
        }
    }
}
