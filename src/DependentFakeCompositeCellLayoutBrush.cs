/*
 * Covers a bear's whole footprint with dependent layouts. The size comes from the BearCellModel
 * held by layoutMBMP, with the footprint spreading right and down from the touched cell.
 */
using UnityEngine;
using Assets.scripts.Match3Editor.InGameEditor4;
using Assets.scripts.inGame;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Utils.MVVMUtils;

public class DependentFakeCompositeCellLayoutBrush : DependentElementLayoutBrush
{
    public MonoBehavioursModelProvider layoutMBMP;

    public override bool Draw(CellPositionLayout cellPosL, BaseModel cellModel = null)
    {
        // Without a model provider there is no size to use, so nothing is drawn.
        if (layoutMBMP == null)
            return false;
        var bearCellModel = (BearCellModel)layoutMBMP._baseModel;
        var bearWidth = bearCellModel.width;
        var bearHeight = bearCellModel.height;
        EditorGrid editorGrid = (EditorGrid)SceneComponentProvider.GetComponent(typeof(EditorGrid));
        // Columns Column to Column + width - 1 must exist, and rows Row down to Row - height + 1
        // must not go below 0. For example, with grid width 6, a 2×2 bear at column 4, row 1 fits,
        // covering columns 4–5 and rows 1–0.
        if (editorGrid.Width < cellPosL.Column + bearWidth || 0 > cellPosL.Row - bearHeight + 1)
            return false;
        for (int w = 0; w < bearWidth; w++)
        {
            for (int h = 0; h < bearHeight; h++)
            {
                // Draws column by column and stops at the first failure, leaving cells already
                // drawn in place. No source model is passed on.
                if (!base.Draw(editorGrid[cellPosL.Column + w, cellPosL.Row - h], null))
                    return false;
            }
        }
        return true;
    }
}
