/*
 * Moves and turns one lobby character across the iso tile grid. StartRoute finds the nearest tile,
 * asks the field's route builder for a path to currentTarget, and either turns in place or starts
 * a coroutine that walks a smoothed curve built by ComputableRoute, setting position and facing
 * every frame. ComputableRoute turns the tile path into straight, Bezier and rotation-only pieces,
 * each owning a slice of a shared 0 to 1 parameter in proportion to its length, so a steady
 * parameter rate gives near-steady speed. Turns run as LeanTween tweens, with turn animator
 * triggers for larger angles. Finished walks and turns report through CompleteAction; Flush stops
 * work silently and ForceComplete finishes it early.
 */
using Assets.Modules.utils;
using Assets.Scripts.Lobby;
using IsoTools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IsoAliveDriver
{
    /// <summary>
    /// Animator float name for turn playback speed; RotateCoroutine sets it to the same multiplier
    /// that shortens the turn tween.
    /// </summary>
    public const string ROTATE_MULTIPLICATOR_KEY = "rotateMultiplicator";

    /// <summary>
    /// Raised by OnCompleteAction when a walk or turn ends or is force-completed.
    /// </summary>
    public System.Action CompleteAction;

    public TileLight myTile;
    /// <summary>
    /// Reset to 0 by StartRoute and Flush; RotateCoroutine takes the simple tween path when it is
    /// above 1.
    /// </summary>
    public int routeStep;

    /// <summary>
    /// NaN means no facing is requested at the end of a move; rotateTargetAngle below is NaN
    /// whenever no turn is in progress.
    /// </summary>
    public float moveTargetAngle = float.NaN;
    public float rotateTargetAngle = float.NaN;

    //current properties
    public IsoObject isoObject;
    public IsoAlive currentIsoAlive;
    /// <summary>
    /// Destination tile; StartRoute replaces it with the route's last tile and ForceComplete snaps
    /// to it.
    /// </summary>
    public TileLight currentTarget;
    public List<TileLight> routeList;
    /// <summary>
    /// All facing changes go to this object's local yaw, while position goes to isoObject.
    /// </summary>
    public GameObject rotateableBody;
    public string currentSpecialBool;
    /// <summary>
    /// With no special bool set, makes CurrentSpeed switch to run speed and the run animation.
    /// </summary>
    public bool isFastForward;
    /// <summary>
    /// While true, RotateWithAnim sets the facing at once instead of animating it.
    /// </summary>
    public bool isForceCompleting;
    private Coroutine turnCoroutine;
    private Coroutine walkCoroutine;

    //shortcuts
    public IsoAliveRig currentAnimRig { get { return currentIsoAlive.currentAnimRig; } }
    public string turnLeftClipName { get { return currentIsoAlive.currentAnimRig.turnLeftClipName; } }
    public string turnRightClipName { get { return currentIsoAlive.currentAnimRig.turnRightClipName; } }
    private IsoFieldController isoFieldController { get { return IsoFieldController.Instance; } }
    /// <summary>
    /// Reading this has a side effect: in both run cases it sets the animator's run bool to true.
    /// MainDriverCoroutine reads it every frame, so speed follows changes to currentSpecialBool or
    /// isFastForward during a walk.
    /// </summary>
    protected float CurrentSpeed
    {
        get
        {
            if (currentSpecialBool == "run")
            {
                currentAnimRig.SetBool("run", true);
                return currentIsoAlive.runSpeed;
            }
            else if (isFastForward && string.IsNullOrEmpty(currentSpecialBool))
            {
                currentAnimRig.animator.SetBool("run", true);
                return currentIsoAlive.runSpeed;
            }
            return currentIsoAlive.baseSpeed;
        }
    }

    /// <summary>
    /// currentTarget must be set before calling; it is then replaced by the last tile of the built
    /// route. The onComplete argument is invoked only when the route is empty and no final facing
    /// was requested; every other outcome reports through CompleteAction.
    /// </summary>
    public void StartRoute(Action onComplete = null)
    {
        routeStep = 0;
        myTile = isoFieldController.FindNearestTile(isoObject.positionX, isoObject.positionY);
        routeList = isoFieldController.RouteBuilder.BuildRoute(isoObject, myTile, currentTarget);

        // Empty route: either finish at once, or just turn to the requested facing in place,
        // keeping the body's current x and z angles.
        if (routeList.Count == 0)
        {
            if (float.IsNaN(moveTargetAngle))
            {
                if (onComplete != null)
                    onComplete();
                return;
            }
            else
            {
                Vector3 endRotation = rotateableBody.transform.localEulerAngles;
                endRotation.y = moveTargetAngle;
                RotateWithAnim(endRotation, 0f);
                return;
            }
        }

        currentTarget = routeList[routeList.Count - 1];

        // A one-tile route with a requested facing only turns; here the target's x and z are zero
        // rather than copied from the body.
        if (routeList.Count == 1 && !float.IsNaN(moveTargetAngle))
        {
            Vector3 endRotation = Vector3.zero;
            endRotation.y = moveTargetAngle;
            RotateWithAnim(endRotation, 0f);
        }
        else
        {
            // The handle is kept so CancellAllTweens and Flush can stop the walk.
            walkCoroutine = CoroutineRunner.Instance.StartCoroutine(MainDriverCoroutine());
        }
    }

    /// <summary>
    /// Builds a piecewise path from a tile route and maps a normalized time in 0 to 1 to a position
    /// and heading. Vertices are the start position (standing in for route[0]), optional short
    /// lead-in and lead-out points along the start and end facings, the interior tiles and the last
    /// tile. Each corner is cut by a quadratic Bezier, or by a rotation-only piece for tiny
    /// corners, and pieces get time slices in proportion to their lengths.
    /// </summary>
    public class ComputableRoute
    {
        #region ANGLE_COSTS_AGENT_SETUP
        private const float MIN_INPLACE_ROTATE_ANGLE = 120f;
        private const float MAX_NON_SMOOTHING_ANGLE = 3f;
        /// <summary>
        /// Distance of the lead-in points from the start position and of the lead-out point from
        /// the last tile.
        /// </summary>
        private const float ANGLE_SMOOTHING_RADIUS = 0.075f;
        /// <summary>
        /// Preferred corner cut radius; ClampBezierRadius limits it to half the shorter adjacent
        /// leg.
        /// </summary>
        private const float BEZIER_RADIUS = 0.7f;//main setting parameter
        #endregion END_OF_ANGLE_AGENT_SETUP

        public float totalLength;
        /// <summary>
        /// Length credited to rotation-only corner pieces, passed in by the caller.
        /// </summary>
        public float rotationLength;
        private List<AbstractRouteSegment> routeParts = new List<AbstractRouteSegment>();

        public ComputableRoute(List<TileLight> route, Vector2 startPos, float rotationPosLength, float startAngle = float.NaN, float finalAngle = float.NaN)
        {
            List<Vector2> tempPositions = new List<Vector2>();
            tempPositions.Add(startPos);

            rotationLength = rotationPosLength;
            //as a grid in prealpha builds allow to move in 3 ways(2 axes and a diagonal), we can discretize
            //the movement angle. But we should create smoothing effect in the points of direction changes.
            //Thus we compute smoothing points in start/finish directions until they completely correspond to the grid.
            //Consider it as local Bezier curves construction so that character can physically flow on a good curve.

            //add start point and starting curve points to array if you need to turn in place
            if (!float.IsNaN(startAngle) && route.Count > 1)
            {
                // Two lead-in points: one ANGLE_SMOOTHING_RADIUS along the start facing, then one
                // the same distance further toward route[1], so the path leaves along the current
                // heading; route[1] is why Count must exceed 1.
                var rotationVector = angleToVector(startAngle);
                tempPositions.Add(startPos + rotationVector.normalized * ANGLE_SMOOTHING_RADIUS);
                tempPositions.Add(tempPositions[1] + (route[1].IsoPositionXY - tempPositions[1]).normalized * ANGLE_SMOOTHING_RADIUS);
            }

            //add default route positions
            for (int i = 1; i < route.Count - 1; i++)
            {
                // Interior tiles only: route[0] is replaced by startPos and the last tile is
                // appended after the lead-out point.
                tempPositions.Add(route[i].IsoPositionXY);
            }

            //add curve points and final point to array if you need to turn in place
            if (!float.IsNaN(finalAngle) && route.Count > 1)
            {
                // Lead-out point ANGLE_SMOOTHING_RADIUS before the last tile, opposite the final
                // facing, so the path arrives along it.
                var rotationVector = angleToVector(finalAngle);
                tempPositions.Add(route[route.Count - 1].IsoPositionXY - rotationVector.normalized * ANGLE_SMOOTHING_RADIUS);
            }

            // With a one-tile route nothing follows startPos, so no pieces are built and
            // totalLength stays 0.
            if (route.Count > 1)
            {
                //add final point without any modifications
                tempPositions.Add(route[route.Count - 1].IsoPositionXY);
            }

            //calculate route segments with constructed vertices
            for (int i = 0; i < tempPositions.Count - 1; ++i)
            {
                // Each leg is shortened at both inner ends by the corner radius there, while the
                // first and last legs keep their outer endpoints. Example: legs of 2 and 0.6
                // meeting at a vertex give a radius of min(0.7, 0.3) = 0.3 there.
                Vector2 moveDirection = (tempPositions[i + 1] - tempPositions[i]).normalized;

                var centerStartPosSmooth = i > 0 ? tempPositions[i] + moveDirection * ClampBezierRadius(tempPositions[i - 1], tempPositions[i], tempPositions[i + 1]) : tempPositions[i];
                var centerEndPosSmooth = i < tempPositions.Count - 2 ? tempPositions[i + 1] - moveDirection * ClampBezierRadius(tempPositions[i], tempPositions[i + 1], tempPositions[i + 2]) : tempPositions[i + 1];
                var routeSegment = AbstractRouteSegment.CreateSegment(centerStartPosSmooth, centerEndPosSmooth);

                // Legs shorter than 0.1 (squared length under 0.01) produce no straight piece.
                if (routeSegment != null)
                    routeParts.Add(AbstractRouteSegment.CreateSegment(centerStartPosSmooth, centerEndPosSmooth));

                //if we have not constructed the points for a local Bezier curve yet, give up on this
                if (i >= tempPositions.Count - 2)
                    continue;

                //a "+" joint route case. just add a Bezier curve
                var curveStartPoint = tempPositions[i + 1] - moveDirection * ClampBezierRadius(tempPositions[i], tempPositions[i + 1], tempPositions[i + 2]);
                // The corner runs from the radius before the vertex to the radius after it, with
                // the vertex as control point, so it starts and ends exactly where the shortened
                // legs end and begin.
                var curveCenterPoint = tempPositions[i + 1];
                var curveEndPoint = curveCenterPoint + (tempPositions[i + 2] - curveCenterPoint).normalized * ClampBezierRadius(tempPositions[i], tempPositions[i + 1], tempPositions[i + 2]);

                // Times are passed as zero; real slices are assigned once the total length is
                // known.
                var bezier = AbstractRouteSegment.CreateBezierSegment(curveStartPoint, curveCenterPoint, curveEndPoint, 0f, 0f, rotationPosLength);
                if (bezier != null)
                {
                    // Consecutive rotation-only corners are merged into one piece, which keeps its
                    // own positions but takes the later finish angle.
                    if (bezier is LinearRotationRouteSegment &&
                        routeParts.Count - 1 >= 0 &&
                        routeParts[routeParts.Count - 1] is LinearRotationRouteSegment)
                        routeParts[routeParts.Count - 1].Add(bezier);
                    else
                        routeParts.Add(bezier);
                }
            }

            totalLength = 0.0f;
            foreach (AbstractRouteSegment segment in routeParts)
                totalLength += segment.GetLength();

            //redistribute segment enter and completion times so that agent could keep constant speed along the entire trajectory.
            float timeShift = 0.0f;
            // Slices cover 0 to 1 in list order: lengths 1, 0.5 and 0.5 give 0 to 0.5, 0.5 to 0.75
            // and 0.75 to 1.
            for (int i = 0; i < routeParts.Count; ++i)
            {
                if (routeParts[i].GetLength() < 0)
                {
                    Debug.LogError("Some length less than zero");
                }
                float tSegment = routeParts[i].GetLength() / totalLength;
                // The first argument is read before timeShift += tSegment runs, so each slice
                // starts where the previous one ended.
                routeParts[i].SetTimes(timeShift, timeShift += tSegment);
            }
        }

        /// <summary>
        /// Finds the first piece whose slice contains t, so a shared boundary goes to the earlier
        /// piece; if none matches it falls back to piece 0. At least one piece must exist, or the
        /// indexing throws.
        /// </summary>
        public void Eval(float t, out Vector2 position, out Vector3 tangent)
        {
            t = Mathf.Clamp01(t);
            int routeIndex = 0;
            for (int i = 0; i < routeParts.Count; ++i)
            {
                if (routeParts[i].tStart <= t && routeParts[i].tFinish >= t)
                {
                    routeIndex = i;
                    break;
                }
            }
            routeParts[routeIndex].EvaluateParams(t, out position, out tangent);
        }

        /// <summary>
        /// Example: legs of 3 and 1 give min(3, 1) / 2 = 0.5, so the radius is 0.5; legs of 4 and 2
        /// keep the full 0.7.
        /// </summary>
        private float ClampBezierRadius(Vector2 start, Vector2 center, Vector2 finish)
        {
            float r = Mathf.Clamp(BEZIER_RADIUS, 0, Mathf.Min((center - start).magnitude, (finish - center).magnitude) / 2);
            return r;
        }

        /// <summary>
        /// Converts an angle in degrees to a unit vector with 0 along +y and 90 along +x, matching
        /// the Atan2(x, y) angles in CreateBezierSegment.
        /// </summary>
        private static Vector2 angleToVector(float angle)
        {
            return new Vector2(Mathf.Sin(0.017453292f * angle), Mathf.Cos(0.017453292f * angle));
        }

        #region ComputableRoutePartClasses
        /// <summary>
        /// Base of the route pieces: each owns a slice from tStart to tFinish of the route
        /// parameter and maps a global t inside it to a position and tangent.
        /// </summary>
        public abstract class AbstractRouteSegment
        {
            public float tStart;
            public float tFinish;
            /// <summary>
            /// Cached slice width, kept in step with the times by the constructor and SetTimes;
            /// evaluators divide by it to get local t.
            /// </summary>
            protected float tDelta;
            protected Vector2 startPos;
            protected Vector2 finishPos;

            public abstract void EvaluateParams(float t, out Vector2 position, out Vector3 tangent);
            public abstract float GetLength();

            public AbstractRouteSegment(Vector2 startPos, Vector2 finishPos, float tStart = 0f, float tFinish = 0f)
            {
                this.startPos = startPos;
                this.finishPos = finishPos;
                this.tStart = tStart;
                this.tFinish = tFinish;
                tDelta = tFinish - tStart;
            }

            public void SetTimes(float tStart, float tFinish)
            {
                this.tStart = tStart;
                this.tFinish = tFinish;
                tDelta = tFinish - tStart;
            }

            /// <summary>
            /// Extends this piece to end where the given one ends, in both position and time.
            /// </summary>
            public virtual void Add(AbstractRouteSegment segment)
            {
                finishPos = segment.finishPos;
                SetTimes(tStart, segment.tFinish);
            }

            /// <summary>
            /// Returns null for legs shorter than 0.1, so callers must check the result.
            /// </summary>
            public static AbstractRouteSegment CreateSegment(Vector2 startPos, Vector2 finishPos, float tStart = 0f, float tFinish = 0f)
            {
                if (finishPos == startPos || (finishPos - startPos).sqrMagnitude < 0.01f)
                    return null;

                return new LinearRouteSegment(startPos, finishPos, tStart, tFinish);
            }

            public static AbstractRouteSegment CreateBezierSegment(Vector2 startPos, Vector2 centerPos, Vector2 finishPos, float tStart, float tFinish, float rotLength)
            {
                //if all three points are on one line, we do not create any special seguments
                Vector3 startVector = centerPos - startPos;
                Vector3 finishVector = finishPos - centerPos;

                // Collinear and pointing the same way: the cross product is zero and the summed
                // vector is longer than the first leg, so a straight piece replaces the curve. A
                // reversal fails the length test and falls through.
                if (Vector3.Cross(startVector, finishVector) == Vector3.zero && (startVector + finishVector).magnitude > startVector.magnitude)
                {
                    return CreateSegment(startPos, finishPos, tStart, tFinish);
                }

                // Tiny corners, with both legs summing to at most 0.15, become rotation-only
                // pieces: position moves straight from start to finish while the heading blends
                // from the incoming to the outgoing angle, both measured with Atan2(x, y) so that
                // 0 degrees is +y.
                if ((centerPos - startPos).magnitude + (finishPos - centerPos).magnitude <= 0.15f)
                {
                    var start = (centerPos - startPos).normalized;
                    var startAngle = Mathf.Atan2(start.x, start.y) * 180 / Mathf.PI;
                    var finish = (finishPos - centerPos).normalized;
                    var finishAngle = Mathf.Atan2(finish.x, finish.y) * 180 / Mathf.PI;

                    return new LinearRotationRouteSegment(startPos, finishPos, tStart, tFinish, startAngle, finishAngle, rotLength);
                }

                // Otherwise a quadratic Bezier with the vertex as its control point.
                return new BezierRouteSegment(startPos, centerPos, finishPos, tStart, tFinish);
            }
        }

        public class LinearRouteSegment : AbstractRouteSegment
        {
            private Vector3 direction;

            public LinearRouteSegment(Vector2 startPos, Vector2 finishPos, float tStart, float tFinish)
                : base(startPos, finishPos, tStart, tFinish)
            {
                direction = (finishPos - startPos).normalized;
            }

            /// <summary>
            /// Local t is (t - tStart) / tDelta; the tangent is the same for the whole piece.
            /// </summary>
            public override void EvaluateParams(float t, out Vector2 position, out Vector3 tangent)
            {
                position = Vector2.Lerp(startPos, finishPos, (t - tStart) / tDelta);
                tangent = direction.normalized;
            }

            public override float GetLength()
            {
                var base1 = (finishPos - startPos).magnitude;
                return base1;
            }
        }

        public class LinearRotationRouteSegment : AbstractRouteSegment
        {
            public float startAngle;
            public float finishAngle;
            /// <summary>
            /// Holds the caller's rotation length, not the distance travelled.
            /// </summary>
            private float length;

            public LinearRotationRouteSegment(Vector2 start, Vector2 finish, float tStart, float tFinish, float startAngle, float finishAngle, float length)
                : base(start, finish, tStart, tFinish)
            {
                this.startAngle = startAngle;
                this.finishAngle = finishAngle;
                this.length = length;
            }

            public override void EvaluateParams(float t, out Vector2 position, out Vector3 tangent)
            {
                position = Vector2.Lerp(startPos, finishPos, (t - tStart) / tDelta);
                // LerpAngle blends the shortest way round, so from 350 to 10 the heading passes
                // through 0.
                tangent = angleToVector(Mathf.LerpAngle(startAngle + (float)360 * 2, finishAngle + (float)360 * 2, (t - tStart) / tDelta));
            }

            public override float GetLength()
            {
                // Turns under 20 degrees get time in proportion to their angle: a 10 degree turn
                // with rotation length 0.9 gets 10 / 180 * 0.9 = 0.05; turns of 20 degrees or more
                // get the full length.
                var dA = Mathf.Abs(Mathf.DeltaAngle(startAngle + 360f * 2, finishAngle + 360f * 2));
                if (dA < 20f)
                    return dA / 180 * length;
                return length;
            }

            /// <summary>
            /// Merging another rotation piece only takes its finish angle; positions and times stay
            /// as they were.
            /// </summary>
            public override void Add(AbstractRouteSegment segment)
            {
                if (segment is LinearRotationRouteSegment)
                    finishAngle = (segment as LinearRotationRouteSegment).finishAngle;
                else
                    base.Add(segment);
            }
        }

        public class BezierRouteSegment : AbstractRouteSegment
        {
            protected Vector2 centerPoint;

            public BezierRouteSegment(Vector2 startPos, Vector2 centerPos, Vector2 finishPos, float tStart, float tFinish)
                : base(startPos, finishPos, tStart, tFinish)
            {
                centerPoint = centerPos;
            }

            public override void EvaluateParams(float t, out Vector2 position, out Vector3 tangent)
            {
                float tLocal = (t - tStart) / tDelta;
                // Quadratic Bezier: (1-u)² start + 2(1-u)u control + u² finish, with u the local
                // t.
                position = (1 - tLocal) * (1 - tLocal) * startPos + 2 * (1 - tLocal) * tLocal * centerPoint + tLocal * tLocal * finishPos;
                // Difference of the two de Casteljau points, which is half the derivative; the
                // driver uses only its direction.
                tangent = Vector2.Lerp(finishPos, centerPoint, 1 - tLocal) - Vector2.Lerp(startPos, centerPoint, tLocal);
            }

            /// <summary>
            /// Control-polygon length, which is never less than the curve's arc length, so curves
            /// get a slightly generous time slice and are walked a little slower.
            /// </summary>
            public override float GetLength()
            {
                return (centerPoint - startPos).magnitude + (finishPos - centerPoint).magnitude;
            }
        }

        public class QuadBezierRouteSegment : BezierRouteSegment
        {
            private Vector2 centerPoint2;

            public QuadBezierRouteSegment(Vector2 startPos, Vector2 centerPos, Vector2 centerPos2, Vector2 finishPos, float tStart, float tFinish)
                : base(startPos, centerPos, finishPos, tStart, tFinish)
            {
                centerPoint2 = centerPos2;
            }

            public override void EvaluateParams(float t, out Vector2 position, out Vector3 tangent)
            {
                float tLocal = (t - tStart) / tDelta;
                // Cubic Bezier position with two control points, in local t.
                position = (1 - tLocal) * (1 - tLocal) * (1 - tLocal) * startPos + 3 * (1 - tLocal) * (1 - tLocal) * tLocal * centerPoint + 3 * (1 - tLocal) * tLocal * tLocal * centerPoint2 + tLocal * tLocal * tLocal * finishPos;
                tangent = 3 * (1 - tLocal) * (1 - tLocal) * (startPos - centerPoint) + 6 * (1 - tLocal) * t * (centerPoint2 - centerPoint) + 3 * t * t * (finishPos - centerPoint2);
            }
        }

        #endregion
    }

    /// <summary>
    /// Stops all work without raising CompleteAction. The walk bools are cleared only while a walk
    /// coroutine is running, and that check must come before CancellAllTweens, which nulls
    /// walkCoroutine. Then target, route, step, angles and special bool are reset.
    /// </summary>
    public void Flush()
    {
        if (walkCoroutine != null)
        {
            currentAnimRig.SetBool("walk", false);
            if (!string.IsNullOrEmpty(currentSpecialBool))
                currentAnimRig.SetBool(currentSpecialBool, false);
        }
        CancellAllTweens();
        currentTarget = null;
        if (routeList != null)
            routeList.Clear();
        routeStep = 0;
        moveTargetAngle = float.NaN;
        rotateTargetAngle = float.NaN;
        currentSpecialBool = null;
    }

    /// <summary>
    /// Does nothing unless a walk or turn is in progress. Otherwise it jumps to the end state
    /// (target tile, requested facing, pending turn angle, animator bools off), cancels the work
    /// and raises CompleteAction once.
    /// </summary>
    public void ForceComplete()
    {
        if (walkCoroutine == null && turnCoroutine == null)
            return;

        //lobby object position
        if (currentTarget != null)
        {
            // Snaps to the target tile; after StartRoute this is the last tile of the route.
            isoObject.positionXY = currentTarget.IsoPositionXY;
            // Applied before the turn target below, so the angle of a turn in progress overrides
            // this one.
            if (!float.IsNaN(moveTargetAngle))
                rotateableBody.transform.localEulerAngles = new Vector3(0, moveTargetAngle, 0);
        }

        //main rotation
        if (!float.IsNaN(rotateTargetAngle))
            rotateableBody.transform.localEulerAngles = new Vector3(0, rotateTargetAngle, 0);

        //animator
        currentAnimRig.SetBool("walk", false);
        if (!string.IsNullOrEmpty(currentSpecialBool))
        {
            currentAnimRig.SetBool(currentSpecialBool, false);
            currentSpecialBool = null;
        }

        // Cancelling after the final pose is set keeps the cancelled tweens and coroutines from
        // reaching their own completion calls.
        CancellAllTweens();

        rotateTargetAngle = float.NaN;
        moveTargetAngle = float.NaN;

        OnCompleteAction();
    }

    /// <summary>
    /// rotateTime is forwarded to RotateCoroutine, which does not use it. While
    /// force-completing, the turn is applied instantly and completion is reported at once.
    /// </summary>
    public void RotateWithAnim(Vector3 targetEulerAngles, float rotateTime)
    {
        if (isForceCompleting)
        {
            rotateableBody.transform.localEulerAngles = targetEulerAngles;
            OnCompleteAction();
        }
        else if (Mathf.Approximately(targetEulerAngles.y, rotateableBody.transform.localEulerAngles.y))
        {
            // Only yaw is compared, so a target differing only in x or z counts as reached.
            // Completion is reported before RotateWithAnim returns, so a CompleteAction handler
            // runs inside this call.
            OnCompleteAction();
        }
        else
        {
            // The handle lets CancellAllTweens stop the turn.
            turnCoroutine = CoroutineRunner.Instance.StartCoroutine(RotateCoroutine(rotateableBody, targetEulerAngles, rotateTime, OnCompleteAction));
        }
    }

    private float ToDegrees(float arg)
    {
        return (180f * arg) / Mathf.PI;
    }

    private bool Valid(Vector2 pos)
    {
        return isoFieldController.IsFree(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y), isoObject);
    }

    /// <summary>
    /// Cancels every LeanTween on the character object and the rotating body, stops a turn
    /// coroutine and stops the walk; none of this raises CompleteAction, and animator bools are
    /// left as they are.
    /// </summary>
    public void CancellAllTweens()
	{
        LeanTween.cancel(currentIsoAlive.gameObject);
        LeanTween.cancel(rotateableBody);
        if (turnCoroutine != null)
        {
            CoroutineRunner.Instance.StopCoroutine(turnCoroutine);
            turnCoroutine = null;
        }
        if (walkCoroutine != null)
        {
            StopWalk();
        }
    }

    void OnCompleteAction()
    {
        if (CompleteAction != null)
            CompleteAction();
    }

    /// <summary>
    /// Builds the route from the current position and yaw (plus rotationDelta). Each frame it
    /// advances a normalized time by speed over route length and places the character at that
    /// point, facing along the tangent. Past 1 it snaps to the last tile, clears the animator bools
    /// and raises CompleteAction.
    /// </summary>
    IEnumerator MainDriverCoroutine()
    {
        //calculate route
        ComputableRoute routeFunc = new ComputableRoute(
                                        routeList,
                                        isoObject.positionXY,
                                        currentIsoAlive.halfStepAnimDuration * CurrentSpeed / currentIsoAlive.turnDuration,
                                        rotateableBody.transform.localEulerAngles.y + currentIsoAlive.rotationDelta,
                                        moveTargetAngle + currentIsoAlive.rotationDelta);

        //start animation
        if (!string.IsNullOrEmpty(currentSpecialBool))
        {
            // The special bool stays on together with walk for the whole walk and is cleared at
            // the end.
            currentAnimRig.SetBool(currentSpecialBool, true);
        }
        currentAnimRig.SetBool("walk", true);
        
        //move and rotate lobby object
        float time = 0;
        while (true)
        {
            // Route fraction per frame is speed × frame time / turnDuration / totalLength.
            // Example: speed 2, frame 0.02, turnDuration 1 and length 4 give 0.01, so about 100
            // frames. With a zero totalLength (a one-tile route) and a positive frame time this is
            // infinite, so the loop ends on its first pass.
            float deltaTime = CurrentSpeed * Time.deltaTime / currentIsoAlive.turnDuration / routeFunc.totalLength;
            time += deltaTime;
            // Overshooting 1 snaps exactly to the last tile instead of evaluating past the end of
            // the route.
            if (time > 1)
            {
                //end
                isoObject.positionXY = routeList[routeList.Count - 1].IsoPositionXY;
                // The final facing is set without rotationDelta, whereas per-frame facings add it.
                // Without a requested facing (NaN) the last per-frame facing stays.
                if (!float.IsNaN(moveTargetAngle))
                    rotateableBody.transform.localEulerAngles = new Vector3(0, moveTargetAngle, 0);
                break;
            }
            else
            {
                //redraw position
                Vector2 position;
                Vector3 tangent;
                routeFunc.Eval(time, out position, out tangent);

                isoObject.positionXY = position;
                // Yaw is rotationDelta minus the tangent's Atan2(y, x) angle in degrees; the same
                // offset is added to the start and end angles given to ComputableRoute above.
                rotateableBody.transform.localEulerAngles = new Vector3(0, currentIsoAlive.rotationDelta - Mathf.Atan2(tangent.y, tangent.x) * Mathf.Rad2Deg, 0);
                yield return null;
            }
        }

        // Cleared before OnCompleteAction, so a completion handler that starts a new walk or calls
        // Flush sees no running walk.
        walkCoroutine = null;

        //turn off animator parameters
        currentAnimRig.SetBool("walk", false);
        if (!string.IsNullOrEmpty(currentSpecialBool))
        {
            currentAnimRig.SetBool(currentSpecialBool, false);
            currentSpecialBool = null;
        }

        OnCompleteAction();
    }

    void StopWalk()
    {
        if (walkCoroutine != null)
        {
            CoroutineRunner.Instance.StopCoroutine(walkCoroutine);
            walkCoroutine = null;
        }
    }

    /// <summary>
    /// Прокручивает точку во времени из текущего положения в новое
    /// </summary>
    /// <param name="rotateTime">Время вращения</param>
    IEnumerator RotateCoroutine(GameObject rotateableBody, Vector3 targetEulerAngles, float rotateTime, Action onTurnCompleted)
    {
        // Yaw already matches: completion is reported in the frame the coroutine starts, before
        // any tween.
        if (Mathf.Approximately(targetEulerAngles.y, rotateableBody.transform.localEulerAngles.y))
        {
            if (onTurnCompleted != null)
                onTurnCompleted();
            yield break;
        }

        //prepare animation
        rotateTargetAngle = targetEulerAngles.y;
        // Looks for an animator parameter named exactly "turn"; without one, only the simple tween
        // path below is used.
        AnimatorControllerParameter[] animParams = currentAnimRig.animator.parameters;
        bool hasTurn = false;
        for (int i = 0; i < animParams.Length; ++i)
        {
            if (animParams[i].name == "turn")
            {
                hasTurn = true;
                break;
            }
        }

        float deltaAngle = Mathf.Abs(Mathf.DeltaAngle(rotateableBody.transform.localEulerAngles.y, targetEulerAngles.y));
        // The simple path runs when routeStep is above 1, the rig has no turn parameter, or the
        // turn is under 10 degrees, and tweens the body over halfStepAnimDuration. Example: from
        // 350 to 5 is a 15 degree turn by DeltaAngle, so it goes on to the animated path if the
        // other conditions allow.
        if (routeStep > 1 || !hasTurn || deltaAngle < 10f)
        {
            //simple case - we don't have time to compute sophisticated rotation(or we do not need that).
            bool walked = currentAnimRig.animator.GetBool("walk");
            // walked is read before the tween; if the walk bool was off then, it is set off again
            // when the tween finishes.
            LeanTween.rotateLocal(rotateableBody, targetEulerAngles, currentIsoAlive.halfStepAnimDuration).setOnComplete(() =>
            {
                rotateTargetAngle = float.NaN;
                turnCoroutine = null;
                if (walked == false)
                {
                    currentAnimRig.SetBool("walk", false);
                }
                if (onTurnCompleted != null)
                    onTurnCompleted();
            });
            yield break;
        }

        // Sets the cancel trigger, then picks the turn side from angles brought into 0 to 360
        // (adding 1080 keeps negative yaw positive before %). Example: from 30 to 100 the gap of
        // 70 is under 180, so turn_right; from 30 to 300 the gap is 270, so turn_left.
        currentAnimRig.SetTrigger("cancel");
        if ((rotateableBody.transform.localEulerAngles.y + 360 * 3) % 360 < (targetEulerAngles.y + 360 * 3) % 360)
        {
            if ((targetEulerAngles.y + 360 * 3) % 360 - (rotateableBody.transform.localEulerAngles.y + 360 * 3) % 360 < 180)
                currentAnimRig.SetTrigger("turn_right");
            else
                currentAnimRig.SetTrigger("turn_left");
        }
        else
        {
            if ((rotateableBody.transform.localEulerAngles.y + 360 * 3) % 360 - (targetEulerAngles.y + 360 * 3) % 360 < 180)
                currentAnimRig.SetTrigger("turn_left");
            else
                currentAnimRig.SetTrigger("turn_right");
        }

        //target animation playing
        AnimatorClipInfo[] info = currentAnimRig.animator.GetCurrentAnimatorClipInfo(0);

        while (true) {
            // Waits frame by frame until layer 0 plays one of the rig's turn clips, so the clip
            // length used below belongs to the turn.
            if (info.Length != 0 && (info[0].clip.name == turnRightClipName || info[0].clip.name == turnLeftClipName))
            {
                break;
            }
            yield return null;
            info = currentAnimRig.animator.GetCurrentAnimatorClipInfo(0);
        }

        float exitTime = 0.75f;//0.75 - time when animation ends and character stops (90 degrees ~ 12frames from 36)
        // Animator speed multiplier is 180 / deltaAngle, clamped to 0.1 to 20; since deltaAngle
        // lies between 10 and 180 here, mult lies between 1 and 18. The tween lasts clip length ×
        // 0.75 / mult: a 90 degree turn gives mult 2, so a 1 s clip drives a 0.375 s tween.
        var mult = Mathf.Clamp(Mathf.Abs(180 / deltaAngle), 0.1f, 20);


        currentAnimRig.SetFloat(ROTATE_MULTIPLICATOR_KEY, mult);
        var tween = LeanTween.rotateLocal(rotateableBody, targetEulerAngles, info[0].clip.length * exitTime / mult);
        // Unlike the simple path, this completion leaves the walk bool untouched.
        tween.setOnComplete(() =>
        {
            rotateTargetAngle = float.NaN;
            turnCoroutine = null;
            if (onTurnCompleted != null)
                onTurnCompleted();
        });
    }
}
