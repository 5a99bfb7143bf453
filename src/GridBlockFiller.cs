/*
 * Gives every base cell of the grid a block. All positions are visited, and those with an element
 * on the simple-cell layer but none on the block layer get the block brush drawn into them.
 */
using Assets.scripts.Match3Editor.InGameEditor4;
using System.Linq;
using UnityEngine;

public class GridBlockFiller : MonoBehaviour
{
    [SerializeField]
    EditorGrid grid;
    [SerializeField]
    Brush blockBrush;
    [SerializeField]
    int blockLayer;
    [SerializeField]
    int simpleCellLayer;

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
        var simpleCell = cellPos.ElementLayouts.FirstOrDefault(el => el.Layer == simpleCellLayer);
        var simpleBlock = cellPos.ElementLayouts.FirstOrDefault(el => el.Layer == blockLayer);

        if (simpleCell == null)
            return;

        // Existing blocks are kept, not replaced.
        if (simpleBlock == null)
        {
            blockBrush.Draw(cellPos, null);
        }
    }
}
