/*
 * Wraps LeanTween descriptors behind the CustomTweenDescr interface so callers can pause, resume,
 * cancel and attach completion callbacks without touching LTDescr directly. CustomLeanTweenDescr
 * drives one descriptor. CustomCompositeLeanTweenDescr adds a list of further descriptors that are
 * paused and resumed together, while cancel and completion still go to the single descriptor given
 * to its constructor.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomCompositeLeanTweenDescr : CustomLeanTweenDescr
{
    public List<LTDescr> descrs;

    public CustomCompositeLeanTweenDescr(LTDescr descr) : base(descr)
    {
    }

    public override bool IsPaused
    {
        get
        {
            // Reports paused only when every descriptor in descrs has direction 0, so an empty
            // list counts as paused.
            bool res = true;
            foreach (var currDescr in descrs)
                res = res && (currDescr.direction == 0.0f); // paused
            return res;
        }

        set
        {
            // Pause or resume is sent only when the state really changes. A partly paused group
            // reads as not paused, so setting true pauses every entry.
            if (IsPaused != value)
            {
                if (value)
                    foreach (var currDescr in descrs)
                        currDescr.pause();
                else
                    foreach (var currDescr in descrs)
                        currDescr.resume();
            }
        }
    }

    /// <summary>
    /// Acts only on the descriptor passed to the constructor, not on the entries of descrs.
    /// </summary>
    public override void Cancel(bool callOnComplete)
    {
        base.Cancel(callOnComplete);
    }

    public override void SetOnComplete(System.Action callback)
    {
        base.SetOnComplete(callback);
    }

    public override void SetOnComplete(System.Action<object> callback, object callbackParam)
    {
        base.SetOnComplete(callback, callbackParam);
    }
}

public class CustomLeanTweenDescr : CustomTweenDescr
{
    public CustomLeanTweenDescr(LTDescr ltd)
    {
        this.LeanTweenDescr = ltd;
    }

    public LTDescr LeanTweenDescr { get; protected set; }

    public override bool IsPaused
    {
        get
        {
            // A direction of 0 is treated as paused, the same test the composite applies to each
            // entry.
            return LeanTweenDescr.direction == 0.0f;
        }
        set
        {
            if (IsPaused != value)
            {
                if (value)
                    LeanTweenDescr.pause();
                else
                    LeanTweenDescr.resume();
            }
        }
    }

    public override void SetOnComplete(System.Action callback)
    {
        LeanTweenDescr.setOnComplete(callback);
    }

    public override void SetOnComplete(System.Action<object> callback, object callbackParam)
    {
        LeanTweenDescr.setOnComplete(callback, callbackParam);
    }

    public override void Cancel(bool callOnComplete)
    {
        // Cancels by tween id through LeanTween, and callOnComplete decides whether the completion
        // callback still runs.
        LeanTween.cancel(LeanTweenDescr.id, callOnComplete);
    }
}
