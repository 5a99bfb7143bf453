/*
 * Erases conveyer cell layouts from a touched cell whose layer lies in the inclusive range
 * minLayer to maxLayer.
 */
using Assets.Scripts.Utils.MVVMUtils;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class ConveyerCleanerBrush : Brush
    {
        [SerializeField]
        private int minLayer;

        [SerializeField]
        private int maxLayer;

        public override bool Draw(CellPositionLayout cellPosL, BaseModel baseModel = null)
        {
            var layouts = cellPosL.ElementLayouts;
            foreach (var item in layouts)
            {
                if (minLayer <= item.Layer && item.Layer <= maxLayer && item is ConveyerCellElementLayout)
                {
                    var conveyerCellElementLayout = (ConveyerCellElementLayout)item;
                    // The cell is detached from its chain through the brush that created it before
                    // its layout is removed.
                    conveyerCellElementLayout.brush.RemoveElementFromChain(conveyerCellElementLayout, cellPosL.Column, cellPosL.Row);
                    cellPosL.RemoveElementLayout(item);
                }
            }
            // Reports success even when nothing matched.
            return true;
        }
    }
}
