/*
 * Apple-basket block view: Open fires the "open" animator trigger and plays the start sound 0.5 s
 * later, and CloseAndDie forwards straight to the base destroy event.
 */
using Assets.Modules.utils;

namespace Assets.scripts.inGame.gridElement.blocks.view
{
    public class AppleBasketBlockView : BlockView
    {
        /// <summary>
        /// Overrides the base busy handling with no action.
        /// </summary>
        protected override void onBusy()
        {
        }

        public void Open()
        {
            animator.enabled = true;
            animator.SetTrigger("open");
            CoroutineRunner.Instance.DelayedCall(PlayStartSound, 0.5f, true);
        }

        public void CloseAndDie(Block block, bool isSilent)
        {
            onDestroyEvent(block, isSilent);
        }
    }
}
