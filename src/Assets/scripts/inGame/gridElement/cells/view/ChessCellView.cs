/*
 * Shows one of two sprites in a checkerboard pattern based on the parity of the cell's global row
 * plus column, retrying with a 0.1f delay until the cell has a position.
 */
using UnityEngine;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.Modules.utils;

namespace Assets.scripts.inGame.gridElement.cells.view {
    public class ChessCellView : CellView {

        [Header("Спрайты клетки")]
        [SerializeField]
        private GameObject sprite1;
        [SerializeField]
        private GameObject sprite2;

        public override void setModel(Cell cell) {
            base.setModel(cell);
            SetSprite();
        }

        private void SetSprite() {
            var _cellPos = cell.cellPosition;
            if (_cellPos != null)
            {
                // Example: row 2, col 3 gives 5 % 2 = 1, so sprite2 shows; a negative odd sum
                // gives -1, which also takes the else branch.
                if ((_cellPos.globalRow + _cellPos.globalCol) % 2 == 0)
                {
                    sprite1.SetActive(true);
                    sprite2.SetActive(false);
                }
                else
                {
                    sprite1.SetActive(false);
                    sprite2.SetActive(true);
                }
            }
            else {
                CoroutineRunner.Instance.DelayedCall(SetSprite, 0.1f, false);
            }
        }
    }
}
