/*
 * When the blob starts displaying, this optionally schedules the blob's hide and its destroy
 * through CoroutineRunner after their own delays. The two timers are independent, so both can be
 * enabled.
 */
using Assets.Modules.utils;
using UnityEngine;

namespace Assets.scripts.inGame.blob.BlobComponents
{
    [AddComponentMenu("Blobs/Components/AutoClose")]
    public class AutoCloseBlobComponent : BlobComponent
    {
        [SerializeField] private bool hide;
        [SerializeField] private float hideDelay;
        [SerializeField] private bool destroy;
        [SerializeField] private float destroyDelay;

        /// <summary>
        /// Runs on every BeginDisplayEvent, so each display schedules a fresh set of delayed calls.
        /// </summary>
        protected override void OnBeginDisplay(Blob sender)
        {
            base.OnBeginDisplay(sender);

            if (hide)
                CoroutineRunner.Instance.DelayedCall(Hide, hideDelay, true);

            if (destroy)
                CoroutineRunner.Instance.DelayedCall(Destroy, destroyDelay, true);
        }

        private void Hide() {
            Blob.Hide();
        }

        void Destroy() {
            Blob.Destroy();
        }
    }
}
