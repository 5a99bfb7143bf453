/*
 * Controls one view made of a main sprite plus optional HD and MD sprite lists, and treats them as
 * one group for colour, alpha, fades and bounding radius. Alpha fades run as a coroutine tracked
 * in alphaTweenCoroutine with a stored callback. Vertical moves run as a LeanTween tracked in
 * lTween. IsTweening reports either one, and CancelTweens stops both, optionally firing their
 * callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IsoStaticStateView : MonoBehaviour 
{
    /// <summary>
    /// Every group operation uses mainRenderer without a null check, so it must be assigned.
    /// </summary>
    public SpriteRenderer mainRenderer;

    [Header("HD Renderers")]
    public Transform hdRenderersParent;
    public List<SpriteRenderer> hdRenderers = new List<SpriteRenderer>();

    [Header("MD Renderers")]
    public Transform mdRenderersParent;
    public List<SpriteRenderer> mdRenderers = new List<SpriteRenderer>();

    [Header("Animators")]
    private List<Animator> animators = new List<Animator>();

    private Coroutine alphaTweenCoroutine;
    private System.Action onAlphaCompleted;

    private LTDescr lTween = null;

    public bool IsTweening
    {
        get { return alphaTweenCoroutine != null || lTween != null; }
    }

    /// <summary>
    /// Each field is cleared before its callback runs, so a callback that starts a new tween keeps
    /// it. With doCallback false, both tweens stop silently.
    /// </summary>
    public void CancelTweens(bool doCallback = true)
    {
        if (alphaTweenCoroutine != null)
        {
            StopCoroutine(alphaTweenCoroutine);
            alphaTweenCoroutine = null;
            if (doCallback && onAlphaCompleted != null)
            {
                System.Action a = onAlphaCompleted;
                onAlphaCompleted = null;
                a();
            }
        }
        if (lTween != null)
        {
            LTDescr descr = lTween;
            lTween = null;
            LeanTween.cancel(descr.uniqueId, doCallback);
        }
    }

    public void SetColor(Color color)
    {
        foreach (var renderer in hdRenderers)
            if (renderer != null) renderer.color = color;
        foreach (var renderer in mdRenderers)
            if (renderer != null) renderer.color = color;
        mainRenderer.color = color;
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }

    public Color GetColor()
    {
        return mainRenderer.color;
    }

    public void EnableAnimators(bool value)
    {
        foreach (var anim in animators)
        {
            anim.enabled = value;
        }
    }

    public void TweenAlpha(float from, float to, float duration, System.Action onComplete, AnimationCurve curve)
    {
        // A fade that is already running is stopped, and its callback is replaced without being
        // called.
        if (alphaTweenCoroutine != null) StopCoroutine(alphaTweenCoroutine);
        onAlphaCompleted = onComplete;

        // The object is activated first because a coroutine cannot be started on an inactive
        // GameObject, so this also lets a hidden view fade in.
        gameObject.SetActive(true);

        alphaTweenCoroutine = StartCoroutine(AlphaTweenCoroutine(from, to, duration, curve));
    }


    public void TweenLocalY(float to, float duration, System.Action onComplete, AnimationCurve easing)
    {
        // The caller's Action travels as the completion parameter, so OnTweenCompleted can clear
        // lTween before invoking it.
        lTween = LeanTween.moveLocalY(gameObject, to, duration).setEase(easing).setOnComplete(OnTweenCompleted).setOnCompleteParam(onComplete);
    }

    private void OnTweenCompleted(object onComplete)
    {
        lTween = null;
        if (onComplete != null && onComplete is System.Action)
        {
            (onComplete as System.Action)();
        }
    }

    /// <summary>
    /// The curve is sampled at t/duration once per frame. For example, with from 1, to 0, duration
    /// 1, a linear curve and frames of 0.25 s, alpha goes 1, 0.75, 0.5, 0.25 and then is set to
    /// exactly 0. A duration of 0 or less skips the loop and jumps straight to the end value.
    /// </summary>
    public IEnumerator AlphaTweenCoroutine(float from, float to, float duration, AnimationCurve curve)
    {
        float t = 0;
        while (t < duration)
        {
            // Mathf.Lerp clamps its factor to 0..1, so curve values outside that range cannot
            // overshoot from or to.
            SetAlpha(Mathf.Lerp(from, to, curve.Evaluate(t / duration)));
            t += Time.deltaTime;
            yield return null;
        }

        // The end value is set explicitly because the last sampled factor is usually below 1. The
        // callback is taken out of its field before it runs, so a new TweenAlpha called inside it
        // keeps its own callback.
        SetAlpha(to);
        Coroutine current = alphaTweenCoroutine;
        if (onAlphaCompleted != null)
        {
            System.Action a = onAlphaCompleted;
            onAlphaCompleted = null;
            a();
        }

        // Cleared only after the callback, so IsTweening still reports true while the callback
        // runs, and only if the callback did not start a new fade.
        if (alphaTweenCoroutine == current) alphaTweenCoroutine = null;
    }

    /// <summary>
    /// Only alpha changes, and each renderer keeps its own RGB. Null HD or MD entries are skipped.
    /// </summary>
    public void SetAlpha(float alpha)
    {
        Color color;

        foreach (var renderer in hdRenderers)
        {
            if (renderer != null)
            {
                color = renderer.color;
                color.a = alpha;
                renderer.color = color;
            }
        }
        foreach (var renderer in mdRenderers)
        {
            if (renderer != null)
            {
                color = renderer.color;
                color.a = alpha;
                renderer.color = color;
            }
        }
        color = mainRenderer.color;
        color.a = alpha;
        mainRenderer.color = color;
    }

    /// <summary>
    /// Returns the largest distance from this transform to a corner of any renderer's box, starting
    /// from the main renderer. Null HD entries are logged and skipped.
    /// </summary>
    public float GetRadius()
    {
        float radius = GetSingleRadius(transform.position, mainRenderer);

        foreach (var renderer in mdRenderers)
        {
            radius = Mathf.Max(radius, GetSingleRadius(transform.position, renderer));
        }

        foreach (var renderer in hdRenderers)
        {
            if (renderer == null)
            {
                Debug.LogError( "Null renderer in object: " + gameObject.name +" "+ gameObject.transform.parent.name);
                continue;
            }
            radius = Mathf.Max(radius, GetSingleRadius(transform.position, renderer));
        }

        return radius;
    }

    /// <summary>
    /// Measures from pos to the four corners of a box with the renderer's bounds extents, centred
    /// on the renderer's transform position. Example: pos (0,0), renderer at (1,0), extents
    /// (0.5,0.5) give targetPos (-1,0), and the corners give about 0.71, 0.71, 1.58 and 1.58, so
    /// the method returns 1.58.
    /// </summary>
    float GetSingleRadius(Vector3 pos, SpriteRenderer renderer)
    {
        Vector2 targetPos = new Vector2(pos.x - renderer.transform.position.x, pos.y - renderer.transform.position.y);
        float x = renderer.bounds.extents.x;
        float y = renderer.bounds.extents.y;
        float[] candidates = {
            new Vector2(targetPos.x + x, targetPos.y + y).magnitude,
            new Vector2(targetPos.x + x, targetPos.y - y).magnitude,
            new Vector2(targetPos.x - x, targetPos.y + y).magnitude,
            new Vector2(targetPos.x - x, targetPos.y - y).magnitude
        };
        return Mathf.Max(candidates);
    }

    public bool HasParents()
    {
        return hdRenderersParent != null || mdRenderersParent != null;
    }

    public void AddToHdRenderers(SpriteRenderer sprite)
    {
        // The main renderer is refused because GetHdRenderers appends it to its copy, which would
        // then list it twice. Duplicate entries are ignored as well.
        if (mainRenderer == sprite) return;

        if (!hdRenderers.Contains(sprite)) hdRenderers.Add(sprite);
    }

    /// <summary>
    /// Both getters return a new list with mainRenderer appended last, so changing the result does
    /// not alter the stored lists.
    /// </summary>
    public List<SpriteRenderer> GetHdRenderers()
    {
        return new List<SpriteRenderer>(hdRenderers) { mainRenderer };
    }

    public List<SpriteRenderer> GetMdRenderers()
    {
        return new List<SpriteRenderer>(mdRenderers) { mainRenderer };
    }
}
