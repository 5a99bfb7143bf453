/*
 * Plays a block's hint motion: a Z-axis wobble for match-3 hints and a nudge along the shuffle
 * direction for shuffle hints, driven by the Block's show, hide and focus events. UpdateHintAnim
 * restarts both motions and reschedules itself every hintAnimT seconds, while Update samples the
 * curves each frame. shouldAnimate marks the hint as active and isHintShowing marks it as drawn,
 * so a focus change can pause the motion and resume it without ending the hint.
 */
using Assets.Modules.utils;
using UnityEngine;

[RequireComponent(typeof(Block))]
public class BlockHintMovementComponent : MonoBehaviour
{
    [SerializeField]
    private float hintRotAnimT = 1f;

    [SerializeField]
    private float hintRotAnimA = 20f;

    [SerializeField]
    [Header("Rotation")]
    private AnimationCurve hintRotAnim;

    [SerializeField]
    private float hintTransAnimT = 0.5f;

    [SerializeField]
    private float hintTransAnimA = 0.5f;

    [SerializeField]
    private float hintTransAnimDelay = 0.5f;

    [Header("Position")]
    [SerializeField]
    private AnimationCurve hintTransAnim;

    [SerializeField]
    [Header("Common")]
    private float hintAnimT = 4f;

    private Block block;
    private Transform cachedTransform;

    private float hintRotStartTime;
    private float hintTransStartTime;
    private Vector3 hintTransDir;
    private bool isHintShowing;

    private bool isMatch3Hint;
    private bool isShuffleHint;
    private bool shouldAnimate;

    private void Awake()
    {
        block = GetComponent<Block>();
        cachedTransform = transform;
    }

    private void OnEnable()
    {
        block.ShowHintAction += OnShowHintAction;
        block.HideHintAction += OnHideHintAction;
        block.focusChangeEventHandler += OnFocusChange;
    }

    private void OnDisable()
    {
        block.ShowHintAction -= OnShowHintAction;
        block.HideHintAction -= OnHideHintAction;
        block.focusChangeEventHandler -= OnFocusChange;

        // Stops the self-rescheduling loop so it does not keep running while the component is
        // disabled, and puts the block back to rest if a hint was active.
        CoroutineRunner.Instance.CancelDelayedCall(UpdateHintAnim);

        if (isHintShowing || shouldAnimate)
        {
            HideHint();
            ResetHintTransform();
        }
    }

    private void OnHideHintAction(Block sender)
    {
        shouldAnimate = false;

        HideHint();

        CoroutineRunner.Instance.CancelDelayedCall(UpdateHintAnim);

        ResetHintTransform();
    }

    private void OnShowHintAction(Block sender, bool isMatch3, int shuffleXDir, int shuffleYDir)
    {
        // Only dynamic blocks react to a show-hint request.
        if (block.dynamic)
        {
            SetupAndShowHint(isMatch3, shuffleXDir, shuffleYDir);
        }
    }

    private void OnFocusChange(Block sender, bool focusIn)
    {
        // Gaining focus pauses the motion but keeps shouldAnimate, so losing focus resumes it
        // below.
        if (isHintShowing && focusIn)
        {
            HideHint();
        }

        if (shouldAnimate && !focusIn)
        {
            ShowHint();
        }
    }

    private void SetupAndShowHint(bool isMatch3, int shuffleXDir, int shuffleYDir)
    {
        isHintShowing = true;
        shouldAnimate = true;

        isMatch3Hint = isMatch3;
        // A (0,0) shuffle direction means no translation. The previous hintTransDir is left
        // unchanged but is not used.
        isShuffleHint = shuffleXDir != 0 || shuffleYDir != 0;

        if (isShuffleHint)
        {
            hintTransDir = new Vector3(shuffleXDir, shuffleYDir, 0);
        }

        // Cancels any pending loop before the immediate call, so only one reschedule chain stays
        // alive.
        CoroutineRunner.Instance.CancelDelayedCall(UpdateHintAnim);
        UpdateHintAnim();
    }

    private void UpdateHintAnim()
    {
        if (isMatch3Hint)
        {
            hintRotStartTime = Time.time;
        }

        if (isShuffleHint)
        {
            // The nudge starts after the wobble plus a delay. With the defaults it begins at 1 +
            // 0.5 = 1.5 s into each 4 s cycle and lasts 0.5 s.
            hintTransStartTime = Time.time + hintRotAnimT + hintTransAnimDelay;
        }

        CoroutineRunner.Instance.DelayedCall(UpdateHintAnim, hintAnimT);
    }

    private void Update()
    {
        if (isHintShowing && shouldAnimate)
        {
            if (isMatch3Hint)
            {
                var rotDt = Time.time - hintRotStartTime;
                if (rotDt <= hintRotAnimT)
                {
                    // The curve is sampled on normalized time from 0 to 1 and scaled by the
                    // amplitude. With T = 1 and A = 20, at rotDt = 0.5 the angle is 20 ×
                    // Evaluate(0.5) degrees.
                    var angle = hintRotAnimA * hintRotAnim.Evaluate(rotDt / hintRotAnimT);
                    cachedTransform.rotation = Quaternion.Euler(0, 0, angle);
                }
                else
                {
                    // Outside the window the rotation is held at zero until the next cycle
                    // restarts it.
                    cachedTransform.rotation = Quaternion.Euler(Vector3.zero);
                }
            }

            if (isShuffleHint)
            {
                var transDt = Time.time - hintTransStartTime;
                if (transDt <= hintTransAnimT)
                {
                    // The offset is direction × amplitude × curve. For direction (1,0), A = 0.5
                    // and a curve value of 1, the block moves 0.5 units along local x.
                    var pos = hintTransDir * hintTransAnimA * hintTransAnim.Evaluate(transDt / hintTransAnimT);
                    cachedTransform.localPosition = pos;
                }
                else
                {
                    cachedTransform.localPosition = Vector3.zero;
                }
            }
        }
    }

    private void ResetHintTransform()
    {
        // Writes world rotation but local position, matching how Update drives each one.
        cachedTransform.rotation = Quaternion.identity;
        cachedTransform.localPosition = Vector3.zero;
    }

    private void ShowHint()
    {
        isHintShowing = true;
    }

    protected void HideHint()
    {
        isHintShowing = false;
    }
}
