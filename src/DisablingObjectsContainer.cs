/*
 * Cross-fades two arrays of sprites by a day-time progress value. It keeps itself registered with
 * the FX controller while enabled.
 */
using UnityEngine;

public class DisablingObjectsContainer : MonoBehaviour
{
	public SpriteRenderer[] daySpriteRenderers;
	public SpriteRenderer[] nightSpriteRenderers;

	public void SetDayTime (float progress) {
		// At exactly 1 the day-array sprites are deactivated, and at exactly 0 the night-array
		// ones. Any other value activates both, with day alpha 1 - progress and night alpha
		// progress, e.g. 0.25 gives 0.75 and 0.25.
		bool isDay = progress == 1;
		bool isNight = progress == 0;
		
		for (int i = 0; i < daySpriteRenderers.Length; i++) {
			if (isDay) {
				daySpriteRenderers[i].gameObject.SetActive(false);
			} else {
				daySpriteRenderers[i].gameObject.SetActive(true);
				
				Color tmpColor = daySpriteRenderers[i].color;
				tmpColor.a = 1 - progress;
				daySpriteRenderers[i].color = tmpColor;
			}
		}
		
		for (int i = 0; i < nightSpriteRenderers.Length; i++) {
			if (isNight) {
				nightSpriteRenderers[i].gameObject.SetActive(false);
			} else {
				nightSpriteRenderers[i].gameObject.SetActive(true);
				
				Color tmpColor = nightSpriteRenderers[i].color;
				tmpColor.a = progress;
				nightSpriteRenderers[i].color = tmpColor;
			}
		}
	}

	private void OnEnable () {
		// Registration follows OnEnable and removal follows OnDisable, so only enabled containers
		// stay registered.
		if (FXController.Instance != null)
			FXController.Instance.RegisterDisablingObject(this);
	}
	
	private void OnDisable () {
		if (FXController.Instance != null)
			FXController.Instance.UnregisterDisablingObject(this);
	}
}
