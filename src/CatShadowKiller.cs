/*
 * Fades a shadow sprite out while layer 0 of the cat's animator plays any clip from a configured
 * list, and fades it back in otherwise. Awake builds a set from the list and records the shadow's
 * starting alpha as the value to restore. Update polls the current clip each frame but acts only
 * when the clip changes. isShadowHidden keeps a fade from being started again while the shadow is
 * already in that state.
 */
using UnityEngine;
using System.Collections.Generic;

public class CatShadowKiller : MonoBehaviour
{
	[SerializeField]
	private List<AnimationClip> clipsDisablingShadow;
	private HashSet<AnimationClip> clipsDisablingHash;

	[SerializeField]
	private SpriteRenderer shadow;

	[SerializeField]
	private Animator catAnimator;

	private AnimationClip lastPlayingAnimationClip;

	private bool isShadowHidden = false;

	[SerializeField]
	private float transitionTime = 0.5f;

	private float finalAlpha = 1f;

	private void Awake()
	{
		clipsDisablingHash = new HashSet<AnimationClip>(clipsDisablingShadow);
		finalAlpha = shadow.color.a;
	}

	private void Update()
	{
		// With no clip on layer 0, for example during some transitions, the frame is skipped and
		// lastPlayingAnimationClip keeps its old value.
		var clipInfo = catAnimator.GetCurrentAnimatorClipInfo(0);
		if(clipInfo.Length < 1)
			return;

		AnimationClip currentClip = clipInfo[0].clip;
		if (currentClip != lastPlayingAnimationClip)
		{
			lastPlayingAnimationClip = currentClip;
			if (clipsDisablingHash.Contains(currentClip) && !isShadowHidden)
			{
				HideShadow();
			}else if (!clipsDisablingHash.Contains(currentClip) && isShadowHidden)
			{
				ShowShadow();
			}
		}
	}

	private void HideShadow()
	{
		isShadowHidden = true;
		LeanTween.alpha(shadow.gameObject, 0f, transitionTime);
	}

	private void ShowShadow()
	{
		isShadowHidden = false;
		LeanTween.alpha(shadow.gameObject, finalAlpha, transitionTime);
	}
}
