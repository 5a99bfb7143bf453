/*
 * Places one bear layout in the touched cell and shifts it so it sits centred over the bear's full
 * footprint, which reaches right and down from that cell.
 */
using UnityEngine;
using Assets.scripts.Match3Editor.InGameEditor4;
using Assets.scripts.inGame;
using Assets.Scripts.Utils.MVVMUtils;

public class FakeCompositeCellLayoutSetterBrush : Assets.scripts.Match3Editor.InGameEditor4.ElementLayoutSetterBrush
{
    /// <summary>
    /// Copied from the prefab's BearCellModel on each draw.
    /// </summary>
    private int bearWidth;
    private int bearHeight;

    /// <summary>
    /// Pixel size of one grid cell, used only for the offset.
    /// </summary>
    public int cellWidth = 100;
    public int cellHeight = 100;

    public override bool Draw(CellPositionLayout cellPosL, BaseModel baseModel = null)
    {
        BearCellModel bearCellModel = (BearCellModel)elementLayout.GetComponent<MonoBehavioursModelProvider>()._baseModel;
        bearWidth = bearCellModel.width;
        bearHeight = bearCellModel.height;
        if (!CheckDrawAvailability(cellPosL))
        {
            return false;
        }

        var layout = NGUITools.AddChild(gameObject, elementLayout.gameObject).GetComponent<ElementLayout>();
        cellPosL.AddElementLayout(layout);
        // Integer maths: a 2×3 bear with 100-pixel cells gives x = 1 * 100 / 2 = 50 and y = -2 *
        // 100 / 2 = -100. Odd products truncate, so width 2 with 75-pixel cells gives 37.
        layout.gameObject.transform.localPosition = new Vector3((bearWidth - 1) * cellWidth / 2, (-bearHeight + 1) * cellHeight / 2);
        return true;
    }

    /// <summary>
    /// Accepts every cell.
    /// </summary>
    bool CheckDrawAvailability(CellPositionLayout cellPosL)
    {
        return true;
    }
}
