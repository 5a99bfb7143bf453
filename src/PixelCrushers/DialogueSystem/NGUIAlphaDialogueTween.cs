/*
 * Fades an NGUI panel's or widget's alpha toward 1 (forward) or 0 (backward) with a per-frame
 * coroutine rather than NGUI tweens. PlayForward and PlayBackward set the direction and hand off
 * to InitAndStart, which finds a target, picks the frame delay and starts AnimCoroutine on
 * CoroutineRunner.ImmortalInstance. The coroutine reads the shared direction, delay and callback
 * fields every frame, and the panel wins over the widget when both are set.
 */
using System;
using System.Collections;
using UnityEngine;
using Assets.Modules.utils;

namespace PixelCrushers.DialogueSystem
{

	/// <summary>
	/// Tween helper for NGUI widgets, using interpolation rather than NGUI's animation system.
	/// </summary>
	public class NGUIAlphaDialogueTween : DialogueUITweener
	{
		public UIPanel panelTarget;
		public UIWidget widgetTarget;
		public float duration;
		private System.Action onComplete;
		private bool forward;
		private Coroutine currentCoroutine;
		private int currentFrameDelay;

		public override bool IsPlaying { get { return currentCoroutine != null; } }

		public override void PlayForward(System.Action onComplete, float overrideDuration = float.NaN)
		{
			forward = true;
			InitAndStart(onComplete, overrideDuration);
		}

		public override void PlayBackward(System.Action onComplete, float overrideDuration = float.NaN)
		{
			forward = false;
			InitAndStart(onComplete, overrideDuration);
		}

		private void InitAndStart(System.Action onComplete, float overrideDuration)
		{
			this.onComplete = onComplete;
			if (panelTarget == null && widgetTarget == null)
			{
				panelTarget = GetComponent<UIPanel>();
				widgetTarget = GetComponent<UIWidget>();
			}
			if (panelTarget == null && widgetTarget == null)
			{
				// With no target the callback still fires at once, so a caller waiting on it is
				// not left hanging.
				DebugConsole.Log("No panel or widget", LogType.Error, true);
				if (onComplete != null) onComplete();
				return;
			}
			currentFrameDelay = forward ? forwardFrameDelay : backwardFrameDelay;
			// When a fade is already running, no second coroutine starts. The running loop picks
			// up the new direction, callback and delay, so reversing mid-fade continues from the
			// current alpha.
			if (currentCoroutine == null)
			{
				currentCoroutine = CoroutineRunner.ImmortalInstance.StartCoroutine(AnimCoroutine(float.IsNaN(overrideDuration) ? duration : overrideDuration));
			}
		}

		private IEnumerator AnimCoroutine(float currentDuration)
		{
			// With a zero or negative duration the loop never runs, which skips the division below
			// and snaps straight to the end alpha.
			if (currentDuration < 0) currentDuration = 0;
			float currentValue = 0;
			if (panelTarget != null)
			{
				currentValue = panelTarget.alpha;
			}
			else if (widgetTarget != null)
			{
				currentValue = widgetTarget.alpha;
			}
			else
			{
				currentCoroutine = null;
				if (onComplete != null) onComplete();
				yield break;
			}
			// Maps the current alpha onto the timeline, e.g. alpha 0.5 with duration 2 starts at
			// time 1.
			var currentTime = currentValue * currentDuration;
			while ((forward && currentTime < currentDuration) || (!forward && currentTime > 0))
			{
				while (currentFrameDelay > 0)
				{
					yield return null;
					currentFrameDelay--;
				}
				currentValue = (currentTime / currentDuration);
				if (panelTarget != null)
				{
					panelTarget.alpha = currentValue;
				}
				else if (widgetTarget != null)
				{
					widgetTarget.alpha = currentValue;
				}
				yield return null;
				if (ignoreTimeScale)
				{
					currentTime += forward ? Time.unscaledDeltaTime : -Time.unscaledDeltaTime;
				}
				else
				{
					currentTime += forward ? Time.deltaTime : -Time.deltaTime;
				}
			}
			// The last step can overshoot, so the alpha is set to exactly 1 or 0.
			if (forward)
			{
				if (panelTarget != null)
				{
					panelTarget.alpha = 1;
				}
				else if (widgetTarget != null)
				{
					widgetTarget.alpha = 1;
				}
			}
			else
			{
				if (panelTarget != null)
				{
					panelTarget.alpha = 0;
				}
				else if (widgetTarget != null)
				{
					widgetTarget.alpha = 0;
				}
			}
			currentCoroutine = null;
			if (onComplete != null) onComplete();
		}

		private void Reset()
		{
			// Only components on this same GameObject are accepted, not ones found on children.
			var panel = GetComponentInChildren<UIPanel>(true);
			this.panelTarget = (panel != null && panel.gameObject == this.gameObject) ? panel : null;
			var widget = GetComponentInChildren<UIWidget>(true);
			this.widgetTarget = (widget != null && widget.gameObject == this.gameObject) ? widget : null;
		}
	}
}
