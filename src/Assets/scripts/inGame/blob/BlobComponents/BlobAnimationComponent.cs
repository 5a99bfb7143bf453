/*
 * Plays legacy Animation clips, named in the inspector, when the blob begins and finishes
 * displaying; each clip plays only when its flag is set.
 */
using UnityEngine;

namespace Assets.scripts.inGame.blob.BlobComponents
{
    [RequireComponent(typeof(Animation))]
    [AddComponentMenu("Blobs/Components/Animation")]
    public class BlobAnimationComponent : BlobComponent
    {
        [SerializeField] private bool showAnim;
        [SerializeField] private string showAnimName;
        [SerializeField] private bool hideAnim;
        [SerializeField] private string hideAnimName;

        private Animation anim;

        protected override void Awake()
        {
            // base.Awake subscribes the display hooks, so it must run for OnBeginDisplay and
            // OnFinishDisplay to be called at all.
            base.Awake();

            anim = GetComponent<Animation>();
        }

        protected override void OnBeginDisplay(Blob sender)
        {
            base.OnBeginDisplay(sender);

            if (showAnim)
                anim.Play(showAnimName);
        }

        protected override void OnFinishDisplay(Blob sender)
        {
            base.OnFinishDisplay(sender);

            if (hideAnim)
                anim.Play(hideAnimName);
        }
    }
}
