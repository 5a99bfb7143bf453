/*
 * A combo effect that works on its targets one at a time. The owner supplies the array through
 * SetTargets, and the subclass calls CompleteTargetEffect for each target it finishes. That raises
 * TargetEffectCompleted with this effect and the target.
 */
using UnityEngine;
using System;

namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public abstract class GenericSeparateComboEffect<T> : AbstractComboEffect
    {
        public event Action<GenericSeparateComboEffect<T>, T> TargetEffectCompleted;

        protected T[] targets;

        protected GenericSeparateComboEffect() {}


        public void SetTargets(T[] targets)
        {
            // Stores the reference, not a copy, so any reordering by a subclass shows in the
            // caller's array.
            this.targets = targets;
        }

        public void CompleteTargetEffect(T target)
        {
            OnTargetEffectCompleted(target);
        }

        private void OnTargetEffectCompleted(T target)
        {
            if (TargetEffectCompleted != null)
                TargetEffectCompleted(this, target);
        }
    }
}
