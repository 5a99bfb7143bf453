/*
 * Drives blob show and hide with NGUI UITweeners. When a show tween is assigned it replaces the
 * base show handling, and OnBlobShowed is raised only once that tween finishes playing forward.
 */
using UnityEngine;
using Assets.Modules.utils.DeviceStatus;

namespace Assets.scripts.inGame.blob.BlobComponents
{
    [AddComponentMenu("Blobs/Components/TweenAnimation")]
    public class BlobTweenAnimComponent : BlobShowingComponent
    {
        [SerializeField] UITweener showAnim;

        [SerializeField] UITweener hideAnim;

        [SerializeField] private bool reverseShowAnim;

        protected override void Awake()
        {
            base.Awake();
            
        }

        protected override void OnBeginDisplay(Blob sender)
        {
            // The base class handles the begin-display step only when no show tween is set.
            if (showAnim==null) {
                base.OnBeginDisplay(sender);
            } else {
                showAnim.SetOnFinished(onForwardAnimationFinished);
                showAnim.PlayForward();
            }
        }

        void onForwardAnimationFinished() {

            if (OnBlobShowed != null) {
                OnBlobShowed();
            }
        }

        protected override void OnFinishDisplay(Blob sender)
        {
            base.OnFinishDisplay(sender);
            // Reversing the show tween takes the place of hideAnim, so showAnim must be assigned
            // whenever this flag is set.
            if (reverseShowAnim) {
                showAnim.PlayReverse();
                return;
            }

            if (hideAnim != null)
                hideAnim.PlayForward();
        }
    }
}
