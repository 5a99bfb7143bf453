/*
 * While its animator state runs, calls FixRayEnabled on each update for the BucketBlockView on the
 * animator's object, keeping the rays matched to the countdown.
 */
using Assets.scripts.inGame.gridElement.blocks.view;
using UnityEngine;

public class BucketViewFixer : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
       var bucketBlockView = animator.gameObject.GetComponent<BucketBlockView>();
       if (bucketBlockView != null)
       {
           bucketBlockView.FixRayEnabled();
       }
    }
}
