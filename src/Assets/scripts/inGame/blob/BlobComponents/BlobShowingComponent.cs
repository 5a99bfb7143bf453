/*
 * Raises OnBlobShowed after the base begin-display handling, which Blob uses to learn it has been
 * shown.
 */
using UnityEngine;

namespace Assets.scripts.inGame.blob.BlobComponents
{
    public class BlobShowingComponent : BlobComponent
    {
        public System.Action OnBlobShowed;

        protected override void OnBeginDisplay(Blob sender)
        {
            base.OnBeginDisplay(sender);
            if (OnBlobShowed != null)
            {
                OnBlobShowed();
            }
        }
    }
}
