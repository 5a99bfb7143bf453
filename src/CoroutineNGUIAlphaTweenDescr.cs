using System.Collections;
using Assets.Modules.utils;
using UnityEngine;

/// <summary>
/// Fades the alpha of an NGUI widget or panel from one value to another along a curve, in a
/// coroutine, after a start delay. The target is the UIRect of the given game object (or the given
/// UIRect itself).
/// </summary>
public class CoroutineNGUIAlphaTweenDescr : CustomTweenDescr
{
    protected UIRect tweenTarget;
    protected float from;
    protected float to;
    protected float startDelay;
    protected float duration;
    protected AnimationCurve animCurve;
    protected bool ignoreTimeScale;

    private bool isPaused;
    private bool isDone;
    private System.Action callback;
    private System.Action<object> callbackWithParam;
    private object callbackParam;
    private Coroutine coroutine;

    public CoroutineNGUIAlphaTweenDescr(Object target, float from, float to, float startDelay, float duration, AnimationCurve animCurve, bool ignoreTimeScale)
    {
        GameObject go = target as GameObject;
        tweenTarget = go != null ? go.GetComponent<UIRect>() : target as UIRect;
        this.from = from;
        this.to = to;
        this.startDelay = startDelay;
        this.duration = duration;
        this.animCurve = animCurve;
        this.ignoreTimeScale = ignoreTimeScale;

        coroutine = CoroutineRunner.Instance.RunCoroutine(Run());
    }

    public override bool IsPaused
    {
        get { return isPaused; }
        set { isPaused = value; }
    }

    public override void SetOnComplete(System.Action callback)
    {
        this.callback = callback;
    }

    public override void SetOnComplete(System.Action<object> callback, object callbackParam)
    {
        this.callbackWithParam = callback;
        this.callbackParam = callbackParam;
    }

    /// <summary>
    /// Stops the tween where it is; with callOnComplete the callbacks still run.
    /// </summary>
    public override void Cancel(bool callOnComplete)
    {
        if (coroutine != null)
        {
            CoroutineRunner.Instance.StopCoroutine(coroutine);
            coroutine = null;
        }
        if (callOnComplete)
        {
            DoCallback();
        }
    }

    private IEnumerator Run()
    {
        if (startDelay > 0)
        {
            if (ignoreTimeScale)
                yield return new WaitForSecondsRealtime(startDelay);
            else
                yield return new WaitForSeconds(startDelay);
        }
        yield return TweenCoroutine();
        coroutine = null;
    }

    /// <summary>
    /// Fades over duration, then snaps to the end value and calls back; a destroyed target ends the
    /// tween without a callback.
    /// </summary>
    protected virtual IEnumerator TweenCoroutine()
    {
        float currentDuration = 0;
        yield return null;
        while (currentDuration < duration)
        {
            if (tweenTarget == null)
                yield break;
            if (IsPaused)
            {
                yield return null;
                continue;
            }
            tweenTarget.alpha = Mathf.Lerp(from, to, animCurve.Evaluate(currentDuration / duration));
            yield return null;
            currentDuration += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        }
        if (tweenTarget == null)
            yield break;
        tweenTarget.alpha = to;
        DoCallback();
    }

    /// <summary>
    /// The callbacks run once.
    /// </summary>
    protected void DoCallback()
    {
        if (isDone)
            return;
        isDone = true;
        if (callback != null)
            callback();
        if (callbackWithParam != null)
            callbackWithParam(callbackParam);
    }
}
