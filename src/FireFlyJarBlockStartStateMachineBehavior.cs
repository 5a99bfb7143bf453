/*
 * On the first entry into its state, jumps to idle at a random normalized time, so separate jars
 * play their idle out of step.
 */
using UnityEngine;

public class FireFlyJarBlockStartStateMachineBehavior : StateMachineBehaviour
{
  bool firstIn = true;
  public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
  {
    if (firstIn)
    {
      animator.Play("idle", -1, Random.Range(0f, 1f));
      firstIn = false;
    }
  }
}
