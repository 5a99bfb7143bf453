/*
 * Adds a Draw overload that writes a move count such as "m: 3" into the brush's first child label
 * before placing the layout as usual.
 */
using UnityEngine;
using Assets.scripts.Match3Editor.InGameEditor4;
using Assets.Scripts.Utils.MVVMUtils;

public class EventBrush : ElementLayoutSetterBrush {


    /// <summary>
    /// Through a Brush reference the inherited override runs instead, and the label is left as is.
    /// </summary>
    public bool Draw(CellPositionLayout cellPosL, BaseModel baseModel = null, int moves = 0)
    {
        UILabel label = gameObject.GetComponentInChildren<UILabel>();
        label.text = "m: " + moves;
        return base.Draw(cellPosL, baseModel);
    }
}
