/*
 * Places a copy of a layout prefab into the touched cell, taking some settings from an optional
 * source model. For moves-change blocks it copies the moves value into the new model and its
 * label. For teleport-in cells it copies the exit column and row. A surprise block's provider is
 * pointed at the passed model itself, so the two share one object.
 */
using Assets.Scripts.Utils.MVVMUtils;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class ElementLayoutSetterBrush : Brush
    {
        [SerializeField]
        public ElementLayout elementLayout;

        public override bool Draw(CellPositionLayout cellPosL, BaseModel baseModel = null)
        {
            // The copy is parented to the brush's own object before being added to the cell.
            var layout = NGUITools.AddChild(gameObject, elementLayout.gameObject).GetComponent<ElementLayout>();
            if (baseModel is MovesChangeBlockModel)
            {
                var model = (MovesChangeBlockModel)baseModel;
                var MBMP = layout.GetComponent<MonoBehavioursModelProvider>();
                ((MovesChangeBlockModel)MBMP.Model).MovesChange = model.MovesChange;
                var lbl = MBMP.GetComponentInChildren<UILabel>();
                if (lbl != null)
                    lbl.text = model.MovesChange.ToString();
            }
            if (baseModel is inGame.TeleportInCellModel)
            {
                var model = (inGame.TeleportInCellModel)baseModel;
                var MBMP = layout.GetComponent<MonoBehavioursModelProvider>();
                ((inGame.TeleportInCellModel)MBMP.Model).TeleportOutColumn = model.TeleportOutColumn;
                ((inGame.TeleportInCellModel)MBMP.Model).TeleportOutRow = model.TeleportOutRow;
            }
            if (baseModel is inGame.SupriseBlockModel)
            {
                var MBMP = layout.GetComponent<MonoBehavioursModelProvider>();
                MBMP._baseModel = baseModel;
            }
            cellPosL.AddElementLayout(layout);
            // Always reports success.
            return true;
        }

        /// <summary>
        /// Returns the prefab, not the instance placed by Draw.
        /// </summary>
        public override ElementLayout GetLayout()
        {
            return elementLayout;
        }
    }
}
