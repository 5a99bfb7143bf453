using System;
using UnityEngine;

namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    /// <summary>
    /// The visual effect of a combo action, made from a prefab by an effect creator: StartEffect
    /// plays it (the animator, if any, drives it) and FinishEffect reports that it has ended;
    /// GetRidOfIt removes it once the action no longer needs it.
    /// </summary>
    public abstract class AbstractComboEffect : MonoBehaviour
    {
        public event Action<AbstractComboEffect> EffectFinished;

        public Animator animator;

        public void StartEffect()
        {
            StartAction();
        }

        protected virtual void StartAction()
        {
            gameObject.SetActive(true);
            if (animator != null)
            {
                animator.enabled = true;
            }
        }

        /// <summary>
        /// Called by the effect itself, or by its animation, when it has played out.
        /// </summary>
        public void FinishEffect()
        {
            if (EffectFinished != null)
            {
                EffectFinished(this);
            }
        }

        public void GetRidOfIt()
        {
            Destroy(gameObject);
        }
    }
}
