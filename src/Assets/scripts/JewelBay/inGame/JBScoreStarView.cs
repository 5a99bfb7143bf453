/*
 * Moves a star from its current position to a target, then lets it disappear and raises its
 * destroyed event. FlyTo stores the target, and when there is no Animator it starts the flight at
 * once through OnAppAnimComplete. The flight uses a FlyingToTargetTimeAnimation component when one
 * is present, otherwise two LeanTween moves with separate easing per axis. Completion runs through
 * OnFlyingComplete, then OnDisappAnimComplete, which waits a few frames before calling Destroy.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.scripts.Controllers;
using UnityEngine;

namespace Assets.scripts.JewelBay.inGame
{
    public class JBScoreStarView : JBDestroyableBehaviour
    {
        private Vector3 dst;

        public LeanTweenType _xTweenType;
        public LeanTweenType _yTweenType;
        public float _flyingDuration;

        private Animator animator;

        private FlyingToTargetTimeAnimation flyingAnimController;

        public void FlyTo(Vector2 dst)
        {
            // The current z is kept, so only x and y change during the flight.
            this.dst = new Vector3(dst.x, dst.y, transform.position.z);
            if (animator != null)
            {
            }
            else
            {
                OnAppAnimComplete();
            }
        }

        public void OnAppAnimComplete()
        {
            Fly();
        }

        public void OnFlyingComplete()
        {
            if (animator != null)
            {
                animator.SetTrigger("disapp");
            }
            else
            {
                OnDisappAnimComplete();
            }
        }

        public void OnDisappAnimComplete()
        {
            if (animator != null)
            {
                animator.Play("clear_state");
            }

            // Parks the star far off to the left while it waits for the delayed destroy, so it
            // does not stay visible at the target.
            transform.position = Vector3.left * 1000;

            StartCoroutine(CallDestroy());
        }

        void Awake()
        {
            animator = GetComponent<Animator>();
            flyingAnimController =
                GetComponent<FlyingToTargetTimeAnimation>();
        }

        private void Fly()
        {
            if (flyingAnimController != null)
            {
                flyingAnimController.ApplyFlyingAnimation(
                    gameObject,
                    transform.position,
                    dst,
                    OnFlyingComplete);
            }
            else
            {
                LeanTween.moveX(gameObject, dst.x,
                    _flyingDuration)
                    .setEase(_xTweenType);
                // Only the y tween carries the completion callback; both tweens share
                // _flyingDuration, so they end together.
                LeanTween.moveY(gameObject, dst.y,
                    _flyingDuration)
                    .setEase(_yTweenType)
                    .setOnComplete(OnFlyingComplete);
            }
        }

        /// <summary>
        /// Waits three frames before raising the destroyed event; after that, a subscribed factory
        /// despawns the star.
        /// </summary>
        IEnumerator CallDestroy()
        {
            yield return null;
            yield return null;
            yield return null;

            Destroy();
        }
    }
}
