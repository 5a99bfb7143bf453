/*
 * Conveyer cell layout that keeps the brush which placed it, so cleaning can unlink it from its
 * chain, and shows its position number in a label.
 */
using Assets.scripts.inGame;
using Assets.Scripts.Utils.MVVMUtils;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class ConveyerCellElementLayout : ElementLayout
    {
        public ConveyerElementLayoutSetterBrush brush;

        [SerializeField]
        private UILabel cellNumLabel;

        public void SetCellNum(int num)
        {
            cellNumLabel.text = num.ToString();
        }
    }
}
