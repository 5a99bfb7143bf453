/*
 * Gives every grid position a base cell: each column and row is visited, and any position with no
 * element on layer 10 gets the simple-cell brush drawn into it.
 */
using Assets.scripts.Match3Editor.InGameEditor4;
using System.Linq;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class GridCellFiller : MonoBehaviour
    {
        const int SIMPLE_CELL_LAYER = 10;
        [SerializeField]
        Brush simpleCellBrush;

        [SerializeField]
        private EditorGrid grid;

        public void FillCells()
        {
            for (int i = 0; i < grid.Width; i++)
            {
                for (int j = 0; j < grid.Height; j++)
                {
                    FillCellPos(grid[i, j]);
                }
            }
        }

        void FillCellPos(CellPositionLayout cellPos)
        {
            var simpleCell = cellPos.ElementLayouts.FirstOrDefault(el => el.Layer == SIMPLE_CELL_LAYER);

            // Positions that already have a base cell are left alone, so calling FillCells again
            // adds nothing.
            if (simpleCell == null)
                 simpleCellBrush.Draw(cellPos, null);
        }
    }
}
