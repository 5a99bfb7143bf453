/*
 * Switches off the Animator running this state when the state is entered or exited. Each side has
 * its own flag, and it acts only if the BlockView on the same object reports isDisableAnimator.
 */
using Assets.scripts.inGame.gridElement.blocks.view;
using UnityEngine;

public class AnimatorDisabler : StateMachineBehaviour
{
	[SerializeField]
	private bool disableEnter = true;

	[SerializeField]
	private bool disableExit;

	private BlockView blockView;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (this.blockView == null)
		{
			// Looked up on the first enter and cached, so the exit check finds no BlockView until
			// an enter has run.
			this.blockView = animator.GetComponent<BlockView>();
		}
		if (this.disableEnter && this.blockView != null && this.blockView.isDisableAnimator)
		{
			animator.enabled = false;
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (this.disableExit && this.blockView != null && this.blockView.isDisableAnimator)
		{
			animator.enabled = false;
		}
	}
}
