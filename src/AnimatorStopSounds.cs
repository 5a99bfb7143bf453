/*
 * An animator state behaviour that stops the configured sound group through the audio manager
 * singleton when its state or its sub-state machine is entered.
 */
using UnityEngine;
using Assets.modules.Sounds;
using Assets.Modules.utils.singletone;

public class AnimatorStopSounds : StateMachineBehaviour
{
    [SerializeField]
    private string soundGroup;

    /// <summary>
    /// Set on the first sub-state machine entry. From then on OnStateEnter returns early, so
    /// stopping happens only on machine entries.
    /// </summary>
    private bool isStateMachine = false;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null || animator.gameObject == null)
        {
            return;
        }

        if (isStateMachine)
            return;
            
        Singleton<AudioManager>.Instance.SoundController.Stop(soundGroup);
    }

    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        if (animator == null || animator.gameObject == null)
        {
            return;
        }

        isStateMachine = true;
        Singleton<AudioManager>.Instance.SoundController.Stop(soundGroup);
    }
}
