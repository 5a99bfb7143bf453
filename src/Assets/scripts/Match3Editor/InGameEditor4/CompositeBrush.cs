/*
 * Draws with several brushes in order as one stroke and reports its layout from the last child
 * that has one.
 */
using Assets.Scripts.Utils.MVVMUtils;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class CompositeBrush : Brush
    {
        [SerializeField]
        Brush[] brushes;

        public override bool Draw(CellPositionLayout cellPosL, BaseModel baseModel = null)
        {
            // Stops at the first child that fails and returns false; children already drawn keep
            // their output.
            foreach (var item in brushes)
            {
                if (!item.Draw(cellPosL, baseModel))
                    return false;
            }
            return true;
        }

        public override ElementLayout GetLayout()
        {
            for (int i = brushes.Length - 1; i >= 0; i--)
            {
                if (brushes[i].GetLayout() != null)
                    return brushes[i].GetLayout();
            }
            return null;
        }
    }
}
