/*
 * Animation-event handler: intParameter indexes dstAnimators, stringParameter names the trigger to
 * set.
 */
using UnityEngine;

public class AnimationStarter : MonoBehaviour {
    public Animator[] dstAnimators;

    public void onSomeAnimEvent(AnimationEvent e) {
        dstAnimators[e.intParameter].SetTrigger(e.stringParameter);
    }
}
