/*
 * Inspector-configured tween components that each build and start a tween on a target and return a
 * CustomTweenDescr handle for pausing, cancelling and completion callbacks. CustomTweener holds
 * the shared curve, duration, delay and time-scale settings. Subclasses implement TweenTarget,
 * either through LeanTween (alpha and local move) or through coroutine-driven descriptors for NGUI
 * alpha and for alpha plus scale. The callback overloads create the tween first and then attach
 * the callback to the returned handle.
 */
using System;
using System.Collections;

using UnityEngine;

public class CoroutineNGUIAlphaTweener : CustomTweener
{
    public float from;
    public float to;

    protected override CustomTweenDescr TweenTarget(UnityEngine.Object target)
    {
        return new CoroutineNGUIAlphaTweenDescr(target, from, to, startDelay, duration, animCurve, ignoreTimeScale);
    }
}

public abstract class CustomTweener : MonoBehaviour
{
    public AnimationCurve animCurve;
    public float duration;
    public float startDelay;
    public bool ignoreTimeScale;

    protected abstract CustomTweenDescr TweenTarget(UnityEngine.Object target);

    /// <summary>
    /// Uses the component's own GameObject as the target.
    /// </summary>
    public CustomTweenDescr TweenSelf()
    {
        return this.TweenTarget(this.gameObject);
    }

    public CustomTweenDescr TweenAnother(UnityEngine.Object target)
    {
        return this.TweenTarget(target);
    }

    public CustomTweenDescr TweenSelf(System.Action callback)
    {
        CustomTweenDescr ctd = this.TweenSelf();
        ctd.SetOnComplete(callback);
        return ctd;
    }

    public CustomTweenDescr TweenSelf(System.Action<object> callback, object callbackParam)
    {
        CustomTweenDescr ctd = this.TweenSelf();
        ctd.SetOnComplete(callback, callbackParam);
        return ctd;
    }

    public CustomTweenDescr TweenAnother(UnityEngine.Object target, System.Action callback)
    {
        CustomTweenDescr ctd = this.TweenAnother(target);
        ctd.SetOnComplete(callback);
        return ctd;
    }

    public CustomTweenDescr TweenAnother(UnityEngine.Object target, System.Action<object> callback, object callbackParam)
    {
        CustomTweenDescr ctd = this.TweenAnother(target);
        ctd.SetOnComplete(callback, callbackParam);
        return ctd;
    }
}

public class CustomAlphaAndScaleTweenerDescr : CoroutineNGUIAlphaTweenDescr
{
    public AnimationCurve scaleCurve;
    public float ScaleFrom;
    public float ScaleTo;

    public CustomAlphaAndScaleTweenerDescr(GameObject go, float from, float to, float startDelay, float duration, AnimationCurve animCurve,
        float scaleFrom, float scaleTo, AnimationCurve scaleCurve, bool ignoreTimeScale) : base(go, from, to, startDelay, duration, animCurve, ignoreTimeScale)
    {
        this.scaleCurve = scaleCurve;
        this.ScaleTo = scaleTo;
        this.ScaleFrom = scaleFrom;
    }

    /// <summary>
    /// Runs the alpha and scale animation frame by frame. The first step comes one frame after the
    /// coroutine starts, and time is added only after each step, so the first step samples both
    /// curves at 0.
    /// </summary>
    protected override IEnumerator TweenCoroutine()
    {
        float currentDuration = 0;
        float ScaleDelta = ScaleTo - ScaleFrom;
        yield return null;
        while (currentDuration < duration)
        {
            // The target can be destroyed between frames, so it is checked before and after the
            // pause wait.
            if (tweenTarget == null)
                yield break;
            // A paused tween waits here frame by frame and applies no step until resumed; time
            // advances only after the later yield.
            while (IsPaused)
                yield return null;
            if (tweenTarget == null)
                yield break;
            
            tweenTarget.alpha = Mathf.Lerp(from, to, animCurve.Evaluate(currentDuration / duration));
            // Scale uses the scaleCurve value as a factor on the range rather than a clamped lerp,
            // so curve values outside 0..1 overshoot. For example, ScaleFrom 0.5 and ScaleTo 1.5
            // give 1.0 at t 0.5 and 1.7 at t 1.2.
            float t = scaleCurve.Evaluate(currentDuration / duration);
            float scale = ScaleFrom + ScaleDelta * t;
            tweenTarget.transform.localScale = new Vector3(scale, scale, scale);

            yield return null;
            // Unscaled time keeps the tween running while Time.timeScale is 0.
            currentDuration += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        }
        // After the loop the exact end alpha and scale are applied, then DoCallback runs. This
        // also covers a duration of 0 or less, where no step runs at all.
        if (tweenTarget == null)
            yield break;
        tweenTarget.alpha = to;
        tweenTarget.transform.localScale = new Vector3(ScaleTo, ScaleTo, ScaleTo);
        DoCallback();
    }
}
public class CustomAlphaTweener : CustomTweener
{
    public float from;
    public float to;

    protected override CustomTweenDescr TweenTarget(UnityEngine.Object target)
    {
        // The chain sets the start value, the delay, easing from animCurve and the time-scale mode
        // on the LeanTween descriptor before wrapping it.
        LTDescr ltd = LeanTween.alpha(target as GameObject,
            to, duration).setFrom(from).setDelay(startDelay).setEase(animCurve).setIgnoreTimeScale(ignoreTimeScale);

        return new CustomLeanTweenDescr(ltd);
    }
}
public class CustomMoveLocalTweener : CustomTweener
{
    public Vector3 from;
    public Vector3 to;

    protected override CustomTweenDescr TweenTarget(UnityEngine.Object target)
    {
        LTDescr ltd = LeanTween.moveLocal(target as GameObject,
            to, duration).setFrom(from).setDelay(startDelay).setEase(animCurve).setIgnoreTimeScale(ignoreTimeScale);

        return new CustomLeanTweenDescr(ltd);
    }
}

public class CustomNGUIAlphaAndScaleTweener : CustomTweener
{
    public float from;
    public float to;
    public float scaleFrom;
    public float scaleTo;
    public AnimationCurve scaleCurve;

    protected override CustomTweenDescr TweenTarget(UnityEngine.Object target)
    {
        // Forwards the inspector values in the descriptor constructor's order, where the scale
        // settings come after animCurve.
        return new CustomAlphaAndScaleTweenerDescr(target as GameObject, from, to, startDelay, duration,
            animCurve, scaleFrom, scaleTo, scaleCurve, ignoreTimeScale);
    }
}
