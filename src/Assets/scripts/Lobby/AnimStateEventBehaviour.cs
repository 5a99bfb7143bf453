using UnityEngine;

namespace Assets.Scripts.Lobby
{
    /// <summary>
    /// Put on an animator state of a character rig: entering the state tells the rig
    /// (IsoAliveRig.OnAnimStateEntered) whether the state loops, which ends a pending action.
    /// </summary>
    public class AnimStateEventBehaviour : StateMachineBehaviour
    {
        public bool isLooped;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.SendMessage("OnAnimStateEntered", this, SendMessageOptions.DontRequireReceiver);
        }
    }
}
