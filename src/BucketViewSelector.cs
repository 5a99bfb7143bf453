/*
 * When its animator state is entered, calls OnSelectorState on the BucketBlockView on the
 * animator's object, if there is one.
 */
using Assets.scripts.inGame.gridElement.blocks.view;
using UnityEngine;

public class BucketViewSelector : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        var bucketBlockView = animator.gameObject.GetComponent<BucketBlockView>();
        if (bucketBlockView != null)
        {
            bucketBlockView.OnSelectorState();
        }
    }
}
