/*
 * Flies one projectile from this effect's position through every target cell in turn. It calls
 * CompleteTargetEffect as the projectile reaches each target and FinishEffect after the last one.
 * The targets are first reordered by a greedy nearest-neighbour pass so each hop goes to the
 * closest remaining cell. Per-frame speed is speed times flyCurve evaluated on progress: per leg
 * when singleCurve is false, or over the whole route when it is true. The projectile is destroyed
 * projectileDestructionDelay seconds after the final arrival.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public class CellPositionSingleProjectileComboEffect : GenericSeparateComboEffect<CellPosition>
    {
        public GameObject projectileObject;
        public float projectileDestructionDelay;
        public float speed;
        public AnimationCurve flyCurve;
        public bool singleCurve;
        protected override void StartAction()
        {
            base.StartAction();
            StartFly();
        }
        private void StartFly()
        {
            // With no targets the effect finishes immediately and no projectile is spawned.
            if(targets.Length == 0)
            {
                FinishEffect();
                return;
            }


            // Greedy ordering: slot i receives the remaining target nearest to the one in slot
            // i-1, and targets[0] stays first. For example, targets at x=0,5,1 become 0,1,5.
            // Because SetTargets keeps the caller's array, this also reorders the combo action's
            // Targets.
            for(int i = 1; i < targets.Length; i++)
            {
                float dist = float.MaxValue;
                // The inner loop always runs at least once for i < Length, so index is always set
                // before the swap.
                int index = -1;
                for(int j = i; j < targets.Length; j++)
                {
                    float currDist = Vector2.Distance(targets[i-1].transform.position, targets[j].transform.position);
                    if(currDist < dist)
                    {
                        index = j;
                        dist = currDist;
                    }
                }
                CellPosition temp = targets[i];
                targets[i] = targets[index];
                targets[index] = temp;
            }
            
            StartCoroutine(singleCurve ? FlyCoroutineSingleCurve() : FlyCoroutineSeparateCurve());
        }

        private IEnumerator FlyCoroutineSeparateCurve()
        {
            GameObject projectile = GetProjectile();
            for (int i = 0; i < targets.Length; i++)
            {
                Transform currentTarget = targets[i].transform;
                // Measured once per leg so that 1 - dist/baseDist rises from 0 to 1. If the
                // projectile already sits on the target, the loop breaks before this divisor is
                // used.
                float baseDist = Vector2.Distance(projectile.transform.position, currentTarget.position);
                while(true)
                {
                    float dist = Vector2.Distance(projectile.transform.position, currentTarget.position);
                    // Arrival threshold is 0.01 world units.
                    if (dist < 0.01f)
                        break;

                    Vector3 speedVector = currentTarget.position - projectile.transform.position;
                    speedVector.Normalize();
                    float currentSpeed = speed * flyCurve.Evaluate(1f - dist / baseDist);
                    currentSpeed *= Time.deltaTime;
                    // Clamps the step to the remaining distance so the projectile stops on the
                    // target; for example, dist 0.05 and step 0.2 give 0.05.
                    currentSpeed = dist < currentSpeed ? dist : currentSpeed;
                    // The projectile is spawned with identity rotation, so local-space Translate
                    // moves it along world axes.
                    projectile.transform.Translate(speedVector * currentSpeed);
                    // One step per frame.
                    yield return null;
                }
                CompleteTargetEffect(targets[i]);
            }
            GetRidOfProjectile(projectile, projectileDestructionDelay);
            FinishEffect();
        }
        private IEnumerator FlyCoroutineSingleCurve()
        {
            GameObject projectile = GetProjectile();
            // The total is the leg from the start to the first target plus every hop between
            // targets. For example, legs of 2, 3 and 1 give 6, and after 3 units the curve is
            // evaluated at 0.5.
            float totalDistance = Vector2.Distance(projectile.transform.position, targets[0].transform.position);
            float passedDistance = 0f;
            for (int i = 1; i < targets.Length; i++)
            {
                totalDistance += Vector2.Distance(targets[i].transform.position, targets[i-1].transform.position);
            }

            for (int i = 0; i < targets.Length; i++)
            {
                Transform currentTarget = targets[i].transform;
                while (true)
                {
                    float dist = Vector2.Distance(projectile.transform.position, currentTarget.position);
                    if (dist < 0.01f)
                        break;

                    Vector3 speedVector = currentTarget.position - projectile.transform.position;
                    speedVector.Normalize();
                    // Progress is distance flown over the whole path, including the leg from the
                    // start position to the first target.
                    float currentSpeed = speed * flyCurve.Evaluate(passedDistance / totalDistance);
                    currentSpeed *= Time.deltaTime;
                    currentSpeed = dist < currentSpeed ? dist : currentSpeed;
                    projectile.transform.Translate(speedVector * currentSpeed);
                    // Accumulates the actual clamped step, so progress approaches 1 at the final
                    // target.
                    passedDistance += currentSpeed;
                    yield return null;
                }
                CompleteTargetEffect(targets[i]);
            }
            GetRidOfProjectile(projectile, projectileDestructionDelay);
            FinishEffect();
        }

        private GameObject GetProjectile()
        {
            // The template is instantiated at the effect's position and activated so that the copy
            // flies even if the template is inactive.
            GameObject projectile = Instantiate(projectileObject, transform.position, Quaternion.identity);
            projectile.SetActive(true);
            return projectile;
        }
        private void GetRidOfProjectile(GameObject p, float delay)
        {
            Destroy(p, delay);
        }
    }
}
