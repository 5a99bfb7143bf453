using UnityEngine;

namespace Assets.Scripts.Lobby
{
    /// <summary>
    /// Put on an animator sub-state machine of a character rig: entering it tells the rig
    /// (IsoAliveRig.OnSubMachineEntered) whether it is the idle subtree and whether it loops.
    /// </summary>
    public class AnimSubMachineEventBehaviour : StateMachineBehaviour
    {
        public bool isIdleSubTree;
        public bool hasLoopedState;

        public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
        {
            animator.SendMessage("OnSubMachineEntered", this, SendMessageOptions.DontRequireReceiver);
        }
    }
}
