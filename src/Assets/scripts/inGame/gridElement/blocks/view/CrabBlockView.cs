/*
 * Replays a crab block's last move shortly after a model is set, reusing the movable view's tween.
 */
using Assets.Modules.utils;

namespace Assets.scripts.inGame.gridElement.blocks.view
{
    public class CrabBlockView : MovableBlockView
    {  
        public override void setModel(Block block)
        {
            base.setModel(block);
            CoroutineRunner.Instance.DelayedCall(StartMoving, 0.05f, false);
        }

        /// <summary>
        /// Runs 0.05 seconds after setModel; a block with no previous position stays where it is.
        /// </summary>
        private void StartMoving()
        {
            if (_movableBlock.previousCellPosition == null)
            {
                return;
            }
            
            OnBlockMoving(_movableBlock, _movableBlock.previousCellPosition, _movableBlock.cellPosition);
        }
    }
}
