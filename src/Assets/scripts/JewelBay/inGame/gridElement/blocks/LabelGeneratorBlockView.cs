/*
 * On each block data change, runs the base handling and then sets the animator's "fire" trigger
 * when an animator is present.
 */
using Assets.scripts.inGame.gridElement.blocks.view;

namespace Assets.scripts.JewelBay.inGame.gridElement.blocks
{
    public class LabelGeneratorBlockView : BlockView
    {
        protected override void OnBlockDataChanged(Block blockModel)
        {
            base.OnBlockDataChanged(blockModel);
            if (animator != null)
                animator.SetTrigger("fire");
        }
    }
}
