/*
 * Turns every tween in _tweens on or off together through its enabled flag.
 */
using UnityEngine;

public class TweenSwitcher : MonoBehaviour {

	public UITweener[] 		_tweens;

    public void SwitchAnimationState(bool state) {
        for(int i = 0; i < _tweens.Length; i++) {
            _tweens[i].enabled = state;
        }
    }
}
