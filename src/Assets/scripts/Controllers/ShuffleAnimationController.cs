/*
 * Moves a set of objects around a center so that each flies to the position of the next one in a
 * shuffled cycle, and raises ShuffleComplete once those flights have ended. The list overload
 * orders the objects, pairs each with its successor (the last with the first) and asks the
 * per-target overload for a curved LeanTween path whose bend and duration grow with the swept
 * angle. All tweens share one list, and each completion callback checks that list before raising
 * the event. The per-target overload also records angle, control offsets and destination for the
 * editor gizmos, and a single scene instance is registered in Awake and cleared in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils;
using Tweeners;
using UnityEngine;

namespace Assets.scripts.Controllers
{
    public class ShuffleAnimationController : AbstractTweenParams
    {
        /// <summary>
        /// Отвечает за анимацию перемешивания
        /// </summary>
        [Tooltip("Кривая шаффла")]
        public AnimationCurve animCurve;

        /// <summary>
        /// Scales the perpendicular offsets in ApplyBezier together with the angle.
        /// </summary>
        [Tooltip("Все очень сложно - коэффициент при вычислении промежуточных точек")]
        public float force = 0.03f;

        /// <summary>
        /// Control offset length per degree of sweep: with 0.003 and a 90 degree sweep each control
        /// point sits 0.27 units from its end point.
        /// </summary>
        [Tooltip("Все очень сложно - коэффициент при вычислении промежуточных точек")]
        public float cp_k = 0.003f;

        /// <summary>
        /// Flight time per degree of sweep: 0.014 times 90 degrees gives 1.26 seconds.
        /// </summary>
        [Tooltip("Все очень сложно - коэффициент при вычислении времени полета")]
        public float t_k = 0.014f;

        /// <summary>
        /// Filled per target by the per-target overload and read by OnDrawGizmosSelected; the list
        /// overload clears them before each shuffle.
        /// </summary>
        public Dictionary<Transform, float> debugAngles = new Dictionary<Transform, float>();
        public Dictionary<Transform, Vector3> debugCp1 = new Dictionary<Transform, Vector3>();
        public Dictionary<Transform, Vector3> debugCp2 = new Dictionary<Transform, Vector3>();
        public Dictionary<Transform, Vector3> debugDst = new Dictionary<Transform, Vector3>();

        public virtual event Action ShuffleComplete;

        private static ShuffleAnimationController _self;
        /// <summary>
        /// Logs rather than throws: reading before Awake returns null, and a second non-null
        /// assignment still replaces the first after logging.
        /// </summary>
        public static ShuffleAnimationController Instance
        {
            get
            {
                if (_self == null)
                {
                    Debug.LogError("ShuffleAnimationController was not created or wasnt awaken");
                }
                return _self;
            }
            set
            {
                if (_self != null && value != null)
                {
                    Debug.LogError("Multiple ShuffleAnimationController objects");
                }
                _self = value;
            }
        }

        public virtual Dictionary<GameObject, GameObject> ApplyShuffleRotateAnimation
        (List<GameObject> animatedObjects, Vector3 center, float duration)
        {
            // Fewer than two objects cannot form a cycle, so null is returned, no tween starts and
            // ShuffleComplete is not raised.
            if (animatedObjects == null || animatedObjects.Count < 2)
            {
                return null;
            }

            Dictionary<GameObject, GameObject> animationPairs = new Dictionary<GameObject, GameObject>();
            List<LTDescr> completeList = new List<LTDescr>();

            var temp = CDRandom.ShaffleArray(animatedObjects);

            var src = new List<GameObject>();
            foreach (var target in temp)
            {
                src.Add(target);
            }

            // Cleared first because the per-target overload uses Dictionary.Add, which throws on a
            // target that is already present.
            debugAngles.Clear();
            debugCp1.Clear();
            debugCp2.Clear();
            debugDst.Clear();

            var first = src[0];

            for (var i = 0; i < src.Count; i++)
            {
                var obj = src[i];
                // Wrap-around closes the cycle: with A, B, C, A goes to B, B to C and C to A, so
                // every starting position is taken by exactly one object.
                var dst = i < src.Count - 1 ? src[i + 1] : first;

                animationPairs.Add(obj, dst);

                var tween = ApplyShuffleRotateAnimation
                (obj.transform, obj.transform.position, dst.transform.position, center, 0);
                tween.setEase(animCurve)
                .setOnComplete(OnShuffleIntterationComplete, completeList);
                completeList.Add(tween);
            }

            return animationPairs;
        }

        public virtual LTDescr ApplyShuffleRotateAnimation
        (Transform target, Vector3 src, Vector3 dst, Vector3 center, float duration)
        {
            // Flattening to z = 0 keeps the angle and the perpendiculars in the XY plane.
            src = new Vector3(src.x, src.y, 0);
            dst = new Vector3(dst.x, dst.y, 0);

            var v1 = center - src;
            var v2 = center - dst;

            var middle1 = -v1;
            var middle2 = -v2;

            var angle = Vector3.Angle(middle1, middle2);


            Vector3 A = middle1;
            Vector3 B = middle2;
            Vector3 C = Vector3.back;

            // Scalar triple product with Vector3.back; for these flat vectors it equals A.y*B.x -
            // A.x*B.y, which is negative when dst lies counterclockwise of src around the center.
            float check = A.x * (B.y * C.z - B.z * C.y)
                          - A.y * (B.x * C.z - B.z * C.x)
                          + A.z * (B.x * C.y - B.y * C.x);

            if (check < 0)
            {
                angle = 360 - angle;
            }

            // Together with the branch above this gives the counterclockwise sweep from src to
            // dst: 90 degrees counterclockwise stays 90, 90 degrees clockwise becomes 270, and
            // identical directions give 360.
            angle = 360 - angle;

            // Perpendiculars to the directions toward the center, scaled by the sweep, so longer
            // arcs bulge further out.
            var cp1 = new Vector3(v1.y, -v1.x, 0).normalized * cp_k * angle;
            var cp2 = new Vector3(-v2.y, v2.x, 0).normalized * cp_k * angle;

            debugAngles.Add(target, angle);
            debugCp1.Add(target, cp1);
            debugCp2.Add(target, cp2);
            debugDst.Add(target, dst);

            // LeanTween orders bezier points as start, end control, start control, end, so src +
            // cp1 shapes the departure and dst + cp2 the arrival; the duration is t_k times the
            // angle.
            return LeanTween.move
            (
                target.gameObject,
                new LTBezierPath(new[] { src, dst + cp2, src + cp1, dst }),
                t_k * angle
            );
        }

        private void OnDrawGizmosSelected()
        {
            var tempDebugGizmoColor = Gizmos.color;
            foreach (var target in debugAngles.Keys)
            {
                // Uses the live position, so during a flight the red and black lines follow the
                // moving object.
                var src = target.position;
                var dst = debugDst[target];
                Gizmos.color = Color.red;
                Gizmos.DrawLine(src, src + debugCp1[target]);
                Gizmos.color = Color.green;
                Gizmos.DrawLine(dst, dst + debugCp2[target]);

                Gizmos.color = Color.black;
                Gizmos.DrawLine(src, dst);
            }
            Gizmos.color = tempDebugGizmoColor;
        }

        /// <summary>
        /// d1 and d2 are returned as direction vectors of length angle times force, not as
        /// positions.
        /// </summary>
        protected Vector3[] ApplyBezier(GameObject source, GameObject dest, Vector3 center, float angle)
        {
            var src = source.transform.position;
            var dst = dest.transform.position;

            // найти направление в центр
            var v1 = (center - src).normalized;
            var v2 = (center - dst).normalized;

            // найти перпендикуляр
            var pmn1 = new Vector3(v1.y, -v1.x);
            var pmn2 = new Vector3(-v2.y, v2.x);

            // найти вектор
            // http://graphics.stanford.edu/courses/cs248-98-fall/Final/q3.html
            var d1 = pmn1 * angle * force;
            var d2 = pmn2 * angle * force;

            return new[] { src, d1, d2, dst };
        }

        protected virtual void OnShuffleIntterationComplete(object animations)
        {
            var list = (List<LTDescr>)animations;
            bool areComplete = true;

            // One tween still reported as running is enough to know the shuffle is not over, so
            // the scan stops there.
            for (int i = 0; i < list.Count; i++)
            {
                var tween = list[i];
                if (LeanTween.isTweening(tween.id))
                {
                    areComplete = false;
                    break;
                }
            }

            if (areComplete)
            {
                OnCompleteTrigger();
            }
        }

        protected virtual void OnCompleteTrigger()
        {
            ShuffleComplete?.Invoke();
        }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            // Clearing subscribers and the instance lets a later controller register without the
            // multiple-objects error.
            ShuffleComplete = null;
            Instance = null;
        }
    }
}
