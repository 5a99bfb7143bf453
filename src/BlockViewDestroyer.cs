/*
 * Animator state behaviour that calls destroySelf on the animated object's BlockView when the
 * state exits. Objects without a BlockView are left untouched.
 */
using Assets.scripts.inGame.gridElement.blocks.view;

using UnityEngine;

public class BlockViewDestroyer : StateMachineBehaviour {

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        var view = animator.GetComponent<BlockView>();
        if (view != null) {
            view.destroySelf();
        }
    }

}
