/*
 * Base for behaviours attached to a Blob. Awake caches the Blob and subscribes the virtual display
 * hooks to its begin and finish events, so subclasses override the hooks and must call base.Awake.
 */
using UnityEngine;

namespace Assets.scripts.inGame.blob.BlobComponents
{
    [RequireComponent(typeof(Blob))]
    public class BlobComponent : MonoBehaviour
    {
        protected Blob Blob { get; private set; }

        protected virtual void Awake()
        {
            Blob = GetComponent<Blob>();

            Blob.BeginDisplayEvent += OnBeginDisplay;
            Blob.FinishDisplayEvent += OnFinishDisplay;
        }

        protected virtual void OnBeginDisplay(Blob sender)
        {
        }

        protected virtual void OnFinishDisplay(Blob sender)
        {
        }

        /// <summary>
        /// Not subscribed to any Blob event in this class.
        /// </summary>
        protected virtual void OnBlobDisplayed(Blob sender)
        {
        }
    }
}
