/*
 * Keeps this object's Animator registered under the GameObject's name with the nearest
 * BranchAnimatorsContainer above it, but only while the object is enabled. Both lookups happen
 * once in Awake.
 */
using UnityEngine;

namespace Lobby
{
    public class BranchAnimatorRegistrator : MonoBehaviour
    {
        private BranchAnimatorsContainer animatorsContainer;
        private string nameObject;
        private Animator animator;

        private void Awake()
        {
            this.animatorsContainer = this.gameObject.GetComponentInParent<BranchAnimatorsContainer>();
            // The name is captured once, so a later rename still unregisters under the original
            // key.
            this.nameObject = this.gameObject.name;
            this.animator = this.gameObject.GetComponent<Animator>();
        }

        private void OnEnable()
        {
            if (this.animatorsContainer == null || this.animator == null) return;

            this.animatorsContainer.RegisterBrunchAnimator(this.nameObject, this.animator);
        }

        private void OnDisable()
        {
            // Unregistration goes by name alone, so it runs even when no Animator was found.
            if (this.animatorsContainer == null) return;

            this.animatorsContainer.UnregisterBrunchAnimator(this.nameObject, this.animator);
        }
    }
}
