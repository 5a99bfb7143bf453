/*
 * Cross-fades a separately registered branch animator when this behaviour's state is entered on a
 * host animator. The fade waits until the entering transition has finished. The branch animator
 * comes from a container supplied through Init. Until Init runs, or after DeInit, every callback
 * returns at once. The branch animator is looked up by name on each state enter, and GetAnimator
 * throws if that name is not registered.
 */
using UnityEngine;

namespace Lobby
{
    public class BranchAnimStateBehaviour : StateMachineBehaviour
    {
        [SerializeField]
        private string branchObjectName;
        [SerializeField]
        private string branchAnimName;

        /// <summary>
        /// Passed straight to CrossFade as its transition duration.
        /// </summary>
        public float durationTime;

        private BranchAnimatorsContainer branchAnimators;
        private bool isEnterTransition;
        private Animator branchAnimator;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (this.branchAnimators == null || animator == null || animator.gameObject == null) return;

            // Arms the pending cross-fade, and OnStateUpdate fires it later.
            this.isEnterTransition = true;
            this.branchAnimator = this.branchAnimators.GetAnimator(this.branchObjectName);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (this.branchAnimators == null || animator == null || animator.gameObject == null) return;

            // Leaving the state disarms a cross-fade that has not yet been issued, so it is
            // dropped.
            this.isEnterTransition = false;
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (this.branchAnimators == null || animator == null || animator.gameObject == null) return;

            if (this.isEnterTransition == false) return;
            // Issues the cross-fade once, after the entering transition ends.
            if (animator.IsInTransition(layerIndex) == false && this.branchAnimator != null)
            {
                this.branchAnimator.CrossFade(this.branchAnimName, this.durationTime);
                // Clearing the flag limits the fade to once per state entry.
                this.isEnterTransition = false;
            }
        }

        public void Init(BranchAnimatorsContainer branchAnimators)
        {
            this.branchAnimators = branchAnimators;
        }

        public void DeInit()
        {
            this.branchAnimators = null;
        }
    }
}
