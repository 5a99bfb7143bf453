/*
 * Holds a name-keyed list of animators. Registrators add and remove entries as their objects are
 * enabled and disabled. Branch state behaviours look entries up by name once Init has handed them
 * this container. Every lookup is a linear Find on nameObject that takes the first match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lobby
{
    public class BranchAnimatorsContainer : MonoBehaviour
    {
        [Serializable]
        public class BranchAnimator
        {
            public string nameObject;
            public Animator animatorObject;

            public BranchAnimator(string name = "", Animator animator = null)
            {
                this.nameObject = name;
                this.animatorObject = animator;
            }
        }

        public List<BranchAnimator> branchAnimator = new List<BranchAnimator>();

        public Animator GetAnimator(string name)
        {
            // Find yields the first entry with that name, or null, and a missing name throws
            // rather than returning null.
            var animator = this.branchAnimator.Find(anim => { return anim.nameObject == name; });

            if (animator != null)
            {
                return animator.animatorObject;
            }
            else throw new System.Exception("No this object in list:: " + name);
        }

        public void RegisterBrunchAnimator(string name, Animator animator)
        {
            var oldAnimator = this.branchAnimator.Find(anim => { return anim.nameObject == name; });

            // A duplicate name keeps the first entry and only logs, so a second animator under the
            // same name never replaces it.
            if (oldAnimator == null) this.branchAnimator.Add(new BranchAnimator(name, animator));
            else Debug.Log("Animator already exists: " + name);
        }

        public void UnregisterBrunchAnimator(string name, Animator animator)
        {
            // Matching uses the name only, and the animator argument plays no part in choosing
            // what to remove.
            var oldAnimator = this.branchAnimator.Find(anim => { return anim.nameObject == name; });

            if (oldAnimator != null)
            {
                this.branchAnimator.Remove(oldAnimator);
            }
        }

        /// <summary>
        /// Hands this container to the branch behaviours of the animator's states.
        /// </summary>
        public void Init(Animator animator)
        {
            // Only behaviours of this type on the animator's states receive the container.
            foreach (var behaviour in animator.GetBehaviours<BranchAnimStateBehaviour>())
            {
                behaviour.Init(this);
            }
        }

        public void ClearBrunchAnimator()
        {
            // Behaviours keep their reference to this container, so after clearing, their
            // GetAnimator calls throw until registrators add entries again.
            this.branchAnimator.Clear();
        }
    }
}
