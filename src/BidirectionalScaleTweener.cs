using UnityEngine;
#if UNITY_EDITOR
using UnityEngine.SceneManagement;
using System.Linq;
#endif
 
public class BidirectionalScaleTweener : MonoBehaviour
{
	public enum SwitchType
	{
		NON_STOP,
		STOP_AND_SCALE,
		STOP_AND_GLUE
	}
	private enum TweenState
	{
		NONE,
		FORWARD,
		BACKWARD
	}
	public float duration;
	public Vector3 forwardFrom;
	public Vector3 forwardTo;
	public AnimationCurve animCurveForward;
	public Vector3 backwardFrom;
	public Vector3 backwardTo;
	public AnimationCurve animCurveBackward;
	public SwitchType switchType;
	
	private TweenState currentTween;
	private TweenState nextTween;
	private int lastTweenId;


	public void PlayForward()
	{
		Play(TweenState.FORWARD);
	}

	public void PlayBackward()
	{
		Play(TweenState.BACKWARD);
	}

	void Start()
	{
		currentTween = TweenState.NONE;
		nextTween = TweenState.NONE;
	}

	private void Play(TweenState direction)
	{
		Vector3 tweenFrom, tweenTo;
		AnimationCurve curve;

		SetProperties(direction, out tweenFrom, out tweenTo, out curve);

		if (currentTween == TweenState.NONE)
		{
			gameObject.transform.localScale = tweenFrom;
			
			currentTween = direction;
			lastTweenId = LeanTween.scale(gameObject, tweenTo, duration)
				.setEase(curve)
				.setOnComplete(OnAnimationComplete)
				.id;
		}
		else if (currentTween == direction)
		{
			LeanTween.cancel(lastTweenId);
			
			gameObject.transform.localScale = tweenFrom;
			lastTweenId = LeanTween.scale(gameObject, tweenTo, duration)
				.setEase(curve)
				.setOnComplete(OnAnimationComplete)
				.id;
		}
		else
		{
			switch (this.switchType)
			{
				case SwitchType.NON_STOP:
				{
					nextTween = direction;
				}
					break;

				case SwitchType.STOP_AND_SCALE:
				{
					var passed = LeanTween.descr(lastTweenId).passed;
					LeanTween.cancel(lastTweenId);
					
					currentTween = direction;
					lastTweenId = LeanTween.scale(gameObject, tweenTo, passed)
						.setEase(curve)
						.setOnComplete(OnAnimationComplete)
						.id;
				}
					break;

				case SwitchType.STOP_AND_GLUE:
				{
					var passed = LeanTween.descr(lastTweenId).passed;
					LeanTween.cancel(lastTweenId);

					currentTween = direction;
					lastTweenId = LeanTween.scale(gameObject, tweenTo, passed)
						.setEase(this.SubCurve(curve, passed / duration, direction))
						.setOnComplete(OnAnimationComplete)
						.id;
				}
					break;
			}
		}
	}

	void OnAnimationComplete()
	{
		currentTween = TweenState.NONE;
		
		if (nextTween != TweenState.NONE)
		{
			Vector3 tweenFrom, tweenTo;
			AnimationCurve curve;
			SetProperties(nextTween, out tweenFrom, out tweenTo, out curve);
			
			currentTween = nextTween;
			nextTween = TweenState.NONE;
			
			lastTweenId = LeanTween.scale(gameObject, tweenTo, duration)
				.setEase(curve)
				.setOnComplete(OnAnimationComplete)
				.id;
		}
	}

	private AnimationCurve SubCurve(AnimationCurve srcCurve, float part, TweenState dir)
	{
		srcCurve = new AnimationCurve(srcCurve.keys);
		var index = srcCurve.AddKey(new Keyframe(1 - part, srcCurve.Evaluate(1 - part)));
		if (index == -1)
			return srcCurve;

		var result = new AnimationCurve();
		for (var i = index; i < srcCurve.keys.Length; i++)
		{
			var keyFrame = srcCurve.keys[i];

			var time = (keyFrame.time - 1 + part) / part;
			var value = keyFrame.value - (1f - time) * srcCurve.keys[index].value;

			result.AddKey(new Keyframe(time, value));
		}

		return result;
	}

	private void SetProperties(TweenState dir, out Vector3 from, out Vector3 to, out AnimationCurve animCurve)
	{
		if (dir == TweenState.FORWARD)
		{
			from = forwardFrom;
			to = forwardTo;
			animCurve = animCurveForward;
		}
		else
		{
			from = backwardFrom;
			to = backwardTo;
			animCurve = animCurveBackward;
		}
	}

}
