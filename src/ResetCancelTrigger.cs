/*
 * Clears the animator's "cancel" trigger whenever a state using this behaviour is entered.
 */
using UnityEngine;

public class ResetCancelTrigger : StateMachineBehaviour 
{
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (animator != null && animator.gameObject != null)
		{
			animator.ResetTrigger("cancel");
		}
	}
}
