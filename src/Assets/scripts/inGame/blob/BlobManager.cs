/*
 * Queues blob display requests from the scene's blob controllers and shows them, holding them back
 * while a modal blob is up. Awake registers the manager under its type. Start subscribes to every
 * BlobController present at that moment, and OnDestroy unsubscribes those it finds then. A request
 * is shown at once unless a modal blob is displaying, in which case it waits. Each destroyed blob
 * frees its slot and releases at most one waiting controller.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.blob.concreteBlob;
using UnityEngine;

namespace Assets.scripts.inGame.blob
{
    /// <summary>
    /// Decides when the blobs of a level (hints, tips, offers) are shown. Every blob controller of
    /// the scene asks here to show its blob; while a modal blob is on screen the others wait, and
    /// the waiting one with the highest priority goes next.
    /// </summary>
    public class BlobManager : MonoBehaviour
    {
        /// <summary>
        /// Hint blobs shown since the game started.
        /// </summary>
        public static int HintsShow { get; private set; }

        /// <summary>
        /// Controllers that asked while a modal blob was up, kept in request order, which settles
        /// ties of priority.
        /// </summary>
        private readonly List<BlobController> waiting = new List<BlobController>();
        private readonly List<BlobController> displaying = new List<BlobController>();

        public int ActiveBlobAmount
        {
            get { return displaying.Count; }
        }

        /// <summary>
        /// Any modal blob in the displaying list blocks, not only the latest one; non-modal blobs
        /// can display side by side.
        /// </summary>
        public bool IsModalOnTop
        {
            get { return displaying.Exists(c => c != null && c.IsModal); }
        }

        protected virtual void Awake()
        {
            SceneComponentProvider.RegisterComponent(typeof(BlobManager), this);
        }

        protected virtual void Start()
        {
            // Controllers created after Start are not subscribed, so their requests never reach
            // this manager.
            foreach (BlobController controller in FindObjectsOfType<BlobController>())
            {
                controller.DisplayOrderEventHandler += OnDisplayOrder;
                controller.BlobDisplayEvent += OnBlobDisplay;
                controller.BlobDestroyedEvent += OnBlobDestroyed;
            }
        }

        protected virtual void OnDestroy()
        {
            foreach (BlobController controller in FindObjectsOfType<BlobController>())
            {
                controller.DisplayOrderEventHandler -= OnDisplayOrder;
                controller.BlobDisplayEvent -= OnBlobDisplay;
                controller.BlobDestroyedEvent -= OnBlobDestroyed;
            }
        }

        private void OnDisplayOrder(BlobController controller)
        {
            // A controller that is already waiting or displaying is ignored, so repeated requests
            // do not queue it twice.
            if (waiting.Contains(controller) || displaying.Contains(controller))
            {
                return;
            }

            if (IsModalOnTop)
            {
                waiting.Add(controller);
                return;
            }

            Display(controller);
        }

        private void Display(BlobController controller)
        {
            displaying.Add(controller);
            controller.DisplayBlob();
        }

        private void OnBlobDisplay(Blob blob, BlobController controller)
        {
            if (blob is InGameHintBlob)
            {
                HintsShow++;
            }
        }

        private void OnBlobDestroyed(BlobController controller)
        {
            displaying.Remove(controller);
            // Drops waiting controllers whose objects were destroyed; Unity's null comparison is
            // true for them.
            waiting.RemoveAll(c => c == null);

            if (waiting.Count == 0 || IsModalOnTop)
            {
                return;
            }

            // Strict greater-than keeps the earliest request on ties: priorities 2, 5, 5 pick the
            // first 5.
            BlobController next = waiting[0];
            for (int i = 1; i < waiting.Count; i++)
            {
                if (waiting[i].Priority > next.Priority)
                {
                    next = waiting[i];
                }
            }
            waiting.Remove(next);
            Display(next);
        }
    }
}
