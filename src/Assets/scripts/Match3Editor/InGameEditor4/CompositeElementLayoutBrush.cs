/*
 * Paints a 2×2 block from one touch: the touched cell, its right neighbour, the cell one row
 * lower, and the diagonal between them, each with its own brush.
 */
using Assets.scripts.inGame;
using Assets.Scripts.Utils.MVVMUtils;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class CompositeElementLayoutBrush : Brush
    {
        [SerializeField]
        private EditorGrid grid;

        [SerializeField]
        private Brush centerBrush;

        [SerializeField]
        private Brush rightBrush;

        [SerializeField]
        private Brush bottomBrush;

        [SerializeField]
        private Brush bottomRightBrush;

        public override bool Draw(CellPositionLayout cellPosL, BaseModel baseModel = null)
        {
            var col = cellPosL.Column;
            var row = cellPosL.Row;
            // Needs a column to the right and a row below, with lower rows having smaller indices.
            // For example, with width 4 a touch at column 3 fails because 3 + 1 is not below 4.
            // The && chain stops at the first brush that fails.
            if (col + 1 < grid.Width && row > 0)
                return centerBrush.Draw(cellPosL) && rightBrush.Draw(grid[col + 1, row])
                    && bottomBrush.Draw(grid[col, row - 1]) && bottomRightBrush.Draw(grid[col + 1, row - 1]);
            else
                return false;
        }
    }
}
