using Assets.modules.Sounds;
using Assets.Modules.utils.singletone;
using UnityEngine;

/// <summary>
/// Plays soundEvent while the animator state runs and stops it when the state exits.
/// </summary>
public class AnimatorPlaySound : StateMachineBehaviour
{
    [SerializeField]
    private string soundEvent;

    [SerializeField]
    private string soundGroup;

    private float lastTimeScale;
    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Skips playback when the animator or its object is already gone.
        if (animator == null || animator.gameObject == null)
        {
            return;
        }

        AudioManager.Instance.SoundController.Play(soundEvent);
        // Time scale at entry, the baseline for noticing a later pause or resume.
        lastTimeScale = Time.timeScale;
    }

    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        if (Mathf.Abs(Time.timeScale - lastTimeScale) <= 0)
        {
            return;
        }

        lastTimeScale = Time.timeScale;
        if (Time.timeScale == 0)
        {
            AudioManager.Instance.SoundController.Stop(soundEvent);
        }
        else
        {
            AudioManager.Instance.SoundController.Play(soundEvent);
        }
    }

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null || animator.gameObject == null)
        {
            return;
        }

        // Stopped on exit so the sound does not outlast the state.
        AudioManager.Instance.SoundController.Stop(soundEvent);
    }
}
