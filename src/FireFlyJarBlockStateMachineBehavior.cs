/*
 * Clears the animator's onDamage flag each time its state is entered.
 */
using UnityEngine;

public class FireFlyJarBlockStateMachineBehavior : StateMachineBehaviour
{
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetBool("onDamage", false);
	}
}
