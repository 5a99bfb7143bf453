/*
 * Flies the helper block to its target cell along a curved path, turning its view to face the
 * direction of travel. When it arrives, it damages the target and finishes the effect.
 */
using System.Collections;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace InGame
{
	public class FireworkHelperBlockEffect : HelperBlockEffect
	{
		public AnimationCurve animCurve;
		public float velocity = 1.5f;
        public Vector2 takeoffVector = new Vector2(-0.2f, 1);

		protected override void DoEffect()
		{
			StartCoroutine(EffectCoroutine());
		}

		private IEnumerator EffectCoroutine()
		{
			yield return ArcMovemenCoroutine();

			DamageTarget();

			FinishEffect();
		}

		private IEnumerator ArcMovemenCoroutine()
		{
			float currentTime = 0f;
			Vector3 startPos = helperBlock.transform.position;
			// Travel time is distance divided by velocity; for example, a distance of 3 at
			// velocity 1.5 takes 2 seconds.
			float duration = Vector2.Distance(helperBlock.transform.position, 
				targetCellPosition.transform.position) / velocity;
			
			InGameCycleController.ConfirmActivityFor(duration);

			while (currentTime < duration)
			{
				// animCurve remaps normalized time; Vector3.Slerp bends the path by rotating
				// between the two positions as vectors instead of moving in a straight line.
				Vector3 newPos = Vector3.Slerp(startPos, targetCellPosition.transform.position, animCurve.Evaluate(currentTime / duration));

                // setting rotation
                float angle = Vector2.Angle(takeoffVector, (Vector2)(newPos - helperBlock.transform.position));

                // Vector2.Angle is unsigned, so a negative cross-product z, meaning a clockwise
                // turn from takeoffVector, flips the angle's sign.
                Vector2 projectileVelocity = (Vector2) (newPos - helperBlock.transform.position);
                Vector3 cross = Vector3.Cross(takeoffVector, projectileVelocity);
                if (cross.z < 0)
                {
                    angle = -angle;
                }
                
                helperView.transform.rotation = Quaternion.Euler(0, 0, angle);
                // setting pos
	            helperBlock.transform.position = newPos;

				yield return null;
				// Time advances after the frame yields, so the loop stops on the first frame where
				// the accumulated time reaches duration.
				currentTime += Time.deltaTime;
			}
		}
	}
}
