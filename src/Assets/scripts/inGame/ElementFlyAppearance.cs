/*
 * Flies targetObject from a start point to an end point along a bezier curve whose control points
 * are fractions of the travel vector, tells the shuffle cycle controller how long it will be busy,
 * and destroys this effect object when the flight ends.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

namespace Assets.Scripts.inGame
{
    public class ElementFlyAppearance : ElementSpecialAppearanceEffect
    {
        public float speed;
        public AnimationCurve curve;

        public Vector3 bezierCPK1 = new Vector3(0.2f, 0.6f, 1f);
        public Vector3 bezierCPK2 = new Vector3(0.7f, 0.2f, 1f);

        protected override void DoAppearance(Vector3 from, Vector3 to)
        {
            targetObject.transform.position = from;

            Vector3 startPoint = from;
            Vector3 endPoint = to;

            Vector3 vector = endPoint - startPoint;
            // Control points are per-axis fractions of the travel vector; cp2 uses the reversed
            // vector, so it lies behind the start point and the path swings back before heading
            // out.
            Vector3 cp1 = startPoint + new Vector3(vector.x * bezierCPK1.x, vector.y * bezierCPK1.y, startPoint.z);

            Vector3 invertVector = -vector;
            Vector3 cp2 = startPoint + new Vector3(invertVector.x * bezierCPK2.x, invertVector.y * bezierCPK2.y, startPoint.z);

            // Time is planar distance divided by speed: 5 units at speed 10 take 0.5 seconds.
            var duration = Vector2.Distance(from, to) / speed;
            var shuffleInGameCycleController =
                (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
            shuffleInGameCycleController.ConfirmActivityFor
            (
                duration
            );

            LeanTween.move(targetObject, new[] { startPoint, cp2, cp1, endPoint }, duration)
                .setEase(curve)
                .setOrientToPath(false)
                .setOnComplete(() =>
                {
                    OnReadyToSet();
                    OnAppearanceCompleted();
                    Destroy(gameObject);
                });
        }
    }
}
