using Assets.Scripts.inGame.shuffle.shuffleCombo;
using UnityEngine;

public class MulticolorAndMulticolorStartEnd : StateMachineBehaviour
{
    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The combo effect must sit on the Animator's object; otherwise GetComponent returns null
        // and StartEffect throws.
        MulticolorAndMulticolorComboEffect multicolorComboEffect = animator.GetComponent<MulticolorAndMulticolorComboEffect>();
        multicolorComboEffect.StartEffect();
    }
}
