/*
 * Visual marker that flies from a source point to a target cell and then removes itself.
 * setPropability sets the alpha of every child sprite from a 0–1 value. flyTo tweens the object
 * and schedules destroy for the moment the tween ends. destroy either triggers the Animator's
 * "destroy" state or destroys the GameObject directly.
 */
using System.Collections.Generic;
using Assets.Modules.utils;
using UnityEngine;

namespace Assets.Scripts.inGame.fingerLine
{
	
	public class BonusForLengthPreview : MonoBehaviour
	{
		private Animator animator;

		public void setPropability(float p)
		{
			// Collects the SpriteRenderers of this object and its children into a list.
			List<SpriteRenderer> previewRenderers = new List<SpriteRenderer>();

			for (int i = 0; i < GetComponentsInChildren<SpriteRenderer>().Length; i++)
			{
				SpriteRenderer renderer = GetComponentsInChildren<SpriteRenderer>()[i];
				previewRenderers.Add(renderer);
			}

			for (int i = 0; i < previewRenderers.Count; ++i)
			{
				SpriteRenderer renderer = previewRenderers[i];
				// Keeps each sprite's RGB and replaces only its alpha.
				renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, getBonusPreviewRendererAlpha(p));
			}
		}

		public void flyTo(Vector3 dst, float duration)
		{
			LeanTween.move(gameObject, dst, duration);
			
			// The destroy call is scheduled for the same duration as the move, so it runs when the
			// flight ends.
			CoroutineRunner.Instance.DelayedCall(destroy, duration, false);
		}

		void Start()
		{
			// Set in Start, so a destroy that runs before Start finds no Animator and destroys the
			// object at once.
			animator = GetComponent<Animator>();
		}

		private float getBonusPreviewRendererAlpha(float propability)
		{
			// Maps probability to alpha between 0.4 and 1: 0 gives 0.4, 0.5 gives 0.7, 1 gives
			// 1.0, and 2 is clamped to 1 and also gives 1.0.
			return 0.4f + Mathf.Clamp(propability, 0f, 1f) * 0.6f;
		}

		void destroy()
		{
			if (animator != null)
			{
				// With an Animator, removal is left to whatever the "destroy" trigger leads to;
				// destroySelf is public so it can be called from outside.
				animator.SetTrigger("destroy");
			}
			else
			{
				destroySelf();
			}
		}

		public void destroySelf()
		{
			Destroy(this.gameObject);
		}
	}
}
