/*
 * Turns on the right-side sprite when the wall model locks shuffling from the first column
 * rightwards, and the top sprite for any other lock type.
 */
using UnityEngine;
using Assets.Modules.utils;

namespace Assets.scripts.inGame.gridElement.cells.view
{
    public class WallCellView : CellView {
        [SerializeField]
        private GameObject spriteRight;
        [SerializeField]
        private GameObject spriteTop;
        
        private WallCellModel model;

        public override void setModel(Cell cell) {
            base.setModel(cell);
            // The model must be a WallCellModel; any other type leaves model null and SetSprite
            // throws.
            model = cell.cellModel as WallCellModel;
            SetSprite();
        }

        private void SetSprite() {
                if (model.shuffleLockBit == ShuffleLockType.FIRST_COL_INCLUDED_AND_RIGHT_FROM_IT) {
                    spriteRight.SetActive(true);
                    spriteTop.SetActive(false);
                } else {
                    spriteRight.SetActive(false);
                    spriteTop.SetActive(true);
                }
        }

    }
}
