/*
 * Tilts a separate body to follow the sideways acceleration of an object moving along the tweened
 * path. Init seeds the position history and the sample window, and it must run before Tween. Each
 * Tween runs the base tween and then SlopeObject, which works out acceleration from the last three
 * positions. It averages that over a sliding window and turns the average into tilt angles. Stop
 * drops the window, so Init must run again before any further Tween.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BoatAnimationPathCreator : AnimationPathCreator
{
    [Header("Тело наклона")]
    [SerializeField]
    private Transform slopeBody;

    [Header("Параметры наклона")]
    [SerializeField]
    private float slopeCoeff;
    [SerializeField]
    private int slopeSmoothness;

    private Vector3 slopePrevPoint0;
    private Vector3 slopePrevPoint1;

    /// <summary>
    /// Sliding window of scaled sideways-acceleration samples, and slopeSum is the running total of
    /// the samples in it.
    /// </summary>
    private Queue<float> slopeStory;
    private float slopeSum;

    protected override void Init()
    {
        base.Init();

        this.slopePrevPoint0 = this.slopePrevPoint1 = this.prevPoint;
        this.slopeStory = new Queue<float>();
        this.slopeSum = 0f;
    }

    private void SlopeObject()
    {
        // Both speeds are per-frame displacements, not rates, and only their difference is divided
        // by deltaTime.
        Vector3 speed = (this.tweenTransform.position - this.slopePrevPoint1);
        Vector3 prevSpeed = (this.slopePrevPoint1 - this.slopePrevPoint0);
        Vector3 accelerate = (speed - prevSpeed) / Time.deltaTime;

        // The cross product with the forward axis gives a direction perpendicular to the previous
        // motion in the XY plane. On the first frame prevSpeed is zero, so Normalize leaves a zero
        // vector and the sample is 0.
        Vector3 vRight = Vector3.Cross(prevSpeed, Vector3.forward);
        vRight.Normalize();

        float accelerateRight = Vector3.Dot(accelerate, vRight);
        accelerateRight *= this.slopeCoeff;

        this.slopeSum += accelerateRight;
        this.slopeStory.Enqueue(accelerateRight);

        // For example, with slopeSmoothness 3 and samples 1, 2, 3, 4, the fourth sample evicts 1,
        // leaving sum 9 over 3 samples, an average of 3.
        if (this.slopeStory.Count > this.slopeSmoothness)
        {
            float storyFirst = this.slopeStory.Dequeue();
            this.slopeSum -= (storyFirst);
        }

        // The window average sets the X angle, and its negation sets the Z angle.
        this.slopeBody.localEulerAngles = new Vector3(this.slopeSum / this.slopeStory.Count, 0f, -this.slopeSum / this.slopeStory.Count);
    }

    public override void Tween()
    {
        base.Tween();

        this.SlopeObject();

        // The history shifts only after SlopeObject has read the previous two positions.
        this.slopePrevPoint0 = this.slopePrevPoint1;
        this.slopePrevPoint1 = this.tweenTransform.position;
    }

    public override void Stop()
    {
        base.Stop();

        this.slopeStory = null;
    }
}
