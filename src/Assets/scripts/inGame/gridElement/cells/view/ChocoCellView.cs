/*
 * Swaps the cell's sprite to img whenever a life-count update finds lifeCount equal to
 * lifeCountSwitchImg (default 1), and plays the change sound if one is set.
 */
using UnityEngine;

using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.gridElement.cells.view;
using Assets.Scripts.inGame.grid;

namespace Assets.scripts.inGame.gridElement.cells.view {
    public class ChocoCellView : CellView {

        public SpriteRenderer sRender;
        public Sprite img;
        public int lifeCountSwitchImg = 1;
        public string onLifeImageChangeSoundName;
        private AudioSource onLifeImageChangeSound;

        protected override void Start() {
            base.Start();

        }

        protected override void updateLifeCount() {
            base.updateLifeCount();
            // This is an equality test, not a threshold: a count jumping past the value, for
            // example from 2 to 0, never swaps the sprite.
            if (cell.lifeCount == lifeCountSwitchImg) {
                sRender.sprite = img;
                if (onLifeImageChangeSound != null) {
                    onLifeImageChangeSound.Play();
                }
            }
        }
    }
}
