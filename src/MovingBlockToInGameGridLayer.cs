/*
 * When its animator state exits, moves the animated object to the ingameGrid layer through
 * MoveToLayer, unless the object's own layer already matches.
 */
using UnityEngine;

public class MovingBlockToInGameGridLayer : StateMachineBehaviour
{
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (animator.gameObject.layer != LayerMask.NameToLayer("ingameGrid"))
		{
			animator.gameObject.transform.MoveToLayer(LayerMask.NameToLayer("ingameGrid"));
		}
	}
}
