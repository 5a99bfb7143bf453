/*
 * Shakes the InGameGrid by tweening its local X and Y with LeanTween, shaped by the curves and
 * duration in ShakeParams. The first ShakeIt records the grid's position and starts both tweens;
 * calls made while shaking go to OverApplyShake, which either rescales the running curves in place
 * or cancels and restarts with amplified new curves. The Y tween's completion ends the shake and
 * puts the grid back at the recorded position. Each start asks the cycle controller to keep
 * activity alive for the shake duration.
 */
using System;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

namespace Assets.Scripts.inGame.grid
{
    [RequireComponent(typeof(InGameGrid))]
    public class GridShaker : MonoBehaviour
    {
        [Serializable]
        public struct ShakeParams
        {
            /// <summary>
            /// Seconds for both the X and Y tween, so they end together.
            /// </summary>
            public float duration;
            /// <summary>
            /// Used as the ease of the X tween, so its value weights the move from the starting
            /// local X toward the target set in StartShake.
            /// </summary>
            public AnimationCurve xCurve;
            public AnimationCurve yCurve;
        }

        /// <summary>
        /// Looked up on every access rather than cached.
        /// </summary>
        private static BaseInGameCycleController ingameCycleController => SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;

        public InGameGrid grid;
        /// <summary>
        /// Added to currentMultiplier for each overlapping shake when multiply is set.
        /// </summary>
        public float multiplierAddition = 0.25f;
        /// <summary>
        /// When false, an overlapping shake just restarts with the new curves unscaled.
        /// </summary>
        public bool multiply;
        /// <summary>
        /// Zero or less means no cap.
        /// </summary>
        public float maxMultiplier;

        private bool isShaking;

        private ShakeParams currentParams;
        /// <summary>
        /// Captured only by ApplyShake, so restarts during a shake reset to the original rest
        /// position, not a displaced one.
        /// </summary>
        private Vector3 baseGridPosition;
        /// <summary>
        /// Scale already baked into currentParams curves; 1 on a fresh shake.
        /// </summary>
        private float currentMultiplier;
        
        private LTDescr xTween;
        private LTDescr yTween;

        public void ShakeIt(ShakeParams shakeParams)
        {
            if (isShaking)
            {
                OverApplyShake(shakeParams);
            }
            else
            {
                ApplyShake(shakeParams);
            }
        }

        private void ApplyShake(ShakeParams shakeParams)
        {
            currentMultiplier = 1f;
            currentParams = shakeParams;
            isShaking = true;
            baseGridPosition = grid.transform.position;
            StartShake();
        }

        private void OverApplyShake(ShakeParams shakeParams)
        {
            if (multiply)
            {
                // Seconds left in the running X tween.
                var tweenDura = xTween.time - xTween.passed;

                // The running shake outlasts the new one, so the new params are dropped and only
                // the live curves are amplified.
                if (tweenDura > shakeParams.duration)
                {
                    var previousMultiplier = currentMultiplier;
                    currentMultiplier += multiplierAddition;
                    if (maxMultiplier > 0 && currentMultiplier > maxMultiplier)
                    {
                        currentMultiplier = maxMultiplier;
                    }

                    // Dividing by previousMultiplier recovers the base value before applying the
                    // new scale: key 0.8 at 1.0 becomes 0.8/1*1.25 = 1.0, then at the next overlap
                    // 1.0/1.25*1.5 = 1.2. Only time and value are copied, so tangents take the
                    // constructor defaults.
                    var xKeys = new Keyframe[currentParams.xCurve.keys.Length];
                    for (int i = 0; i < currentParams.xCurve.keys.Length; i++)
                    {
                        xKeys[i] = new Keyframe(currentParams.xCurve.keys[i].time, currentParams.xCurve.keys[i].value / previousMultiplier * currentMultiplier);
                    }

                    currentParams.xCurve = new AnimationCurve(xKeys);

                    var yKeys = new Keyframe[currentParams.yCurve.keys.Length];
                    for (int i = 0; i < currentParams.yCurve.keys.Length; i++)
                    {
                        yKeys[i] = new Keyframe(currentParams.yCurve.keys[i].time, currentParams.yCurve.keys[i].value  / previousMultiplier * currentMultiplier);
                    }

                    currentParams.yCurve = new AnimationCurve(yKeys);

                    // Swaps the ease on the live tweens; timing and duration are unchanged.
                    xTween.setEase(currentParams.xCurve);
                    yTween.setEase(currentParams.yCurve);
                    return;
                }
	
                // The new shake is at least as long, so its own curves, unscaled from the caller,
                // are multiplied directly: with 1.25 raised to 1.5, key 0.4 becomes 0.6.
                currentMultiplier += multiplierAddition;
                if (maxMultiplier > 0 && currentMultiplier > maxMultiplier)
                {
                    currentMultiplier = maxMultiplier;
                }

                var xKeys2 = new Keyframe[shakeParams.xCurve.keys.Length];
                for (int i = 0; i < shakeParams.xCurve.keys.Length; i++)
                {
                    xKeys2[i] = new Keyframe(shakeParams.xCurve.keys[i].time, shakeParams.xCurve.keys[i].value * currentMultiplier);
                }

                shakeParams.xCurve = new AnimationCurve(xKeys2);

                var yKeys2 = new Keyframe[shakeParams.yCurve.keys.Length];
                for (int i = 0; i < shakeParams.yCurve.keys.Length; i++)
                {
                    yKeys2[i] = new Keyframe(shakeParams.yCurve.keys[i].time, shakeParams.yCurve.keys[i].value  * currentMultiplier);
                }

                shakeParams.yCurve = new AnimationCurve(yKeys2);

            }

            // Also reached when multiply is false; isShaking stays true through the restart.
            LeanTween.cancel(xTween.uniqueId);
            LeanTween.cancel(yTween.uniqueId);
            
            // Back to rest so the new tweens start from the recorded position.
            grid.transform.position = baseGridPosition;

            currentParams = shakeParams;

            StartShake();

        }

        private void StartShake()
        {
            xTween = LeanTween.moveLocalX(grid.gameObject, grid.transform.InverseTransformVector(new Vector3(grid.cellWidth, 0, 0)).x, currentParams.duration)
                    .setEase(currentParams.xCurve);
            // Only the Y tween carries the completion callback; both share one duration.
            yTween = LeanTween.moveLocalY(grid.gameObject, grid.transform.InverseTransformVector(new Vector3(grid.cellHeight, 0, 0)).x, currentParams.duration)
                    .setEase(currentParams.yCurve)
                    .setOnComplete(OnShakeComplete);

            // Keeps the game cycle active for the length of the shake.
            ingameCycleController.ConfirmActivityFor(currentParams.duration);
        }

        private void OnShakeComplete()
        {
            isShaking = false;
            // Restores world position after the tweens moved the local one.
            grid.transform.position = baseGridPosition;
        }

        void Awake()
        {
            // Lets other code find this shaker through SceneComponentProvider; Awake runs before
            // any Start.
            SceneComponentProvider.RegisterComponent(typeof(GridShaker), this);
        }

        private void Reset()
        {
            // Editor Reset fills grid from this object, where RequireComponent ensures one exists.
            grid = GetComponent<InGameGrid>();
        }
    }
}
