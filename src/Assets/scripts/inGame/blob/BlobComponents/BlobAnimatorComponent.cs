/*
 * Fires the Animator triggers "show" and "hide" on the blob's begin- and finish-display events
 * when the matching flag is set. The controller needs triggers with exactly those names.
 */
using UnityEngine;

namespace Assets.scripts.inGame.blob.BlobComponents
{
    [RequireComponent(typeof(Animator))]
    [AddComponentMenu("Blobs/Components/Animator")]
    public class BlobAnimatorComponent : BlobComponent
    {
        [SerializeField] private bool showAnim;
        [SerializeField] private bool hideAnim;

        private Animator anim;

        protected override void Awake()
        {
            base.Awake();

            // Cached once here; both hooks assume the Animator required by the attribute is
            // present.
            anim = GetComponent<Animator>();
        }

        protected override void OnBeginDisplay(Blob sender)
        {
            base.OnBeginDisplay(sender);

            if (showAnim)
                anim.SetTrigger("show");
        }

        protected override void OnFinishDisplay(Blob sender)
        {
            base.OnFinishDisplay(sender);

            if (hideAnim)
                anim.SetTrigger("hide");
        }
    }
}
