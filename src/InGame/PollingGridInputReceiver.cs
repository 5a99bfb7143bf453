/*
 * Relays touch phases from the grid input controller to whoever listens on this object. Each
 * Receive method raises the event of the same phase, passing the receiver itself and the touch
 * unchanged. The receiver keeps no state of its own, so which phases arrive and in what order is
 * decided entirely by the caller. A phase with no listeners is dropped.
 */
using System;
using UnityEngine;

namespace InGame
{
    /// <summary>
    /// A collider target of PollingPlayerGridInputController: the controller's raycasts find it and
    /// hand it the touch, and it passes each phase on to its listeners (the cell position it
    /// belongs to).
    /// </summary>
    public class PollingGridInputReceiver : MonoBehaviour
    {
        /// <summary>
        /// Every event hands over the receiver as sender, so one handler subscribed to many
        /// receivers can tell which cell was touched.
        /// </summary>
        public event Action<PollingGridInputReceiver, PollingPlayerGridInputController.KnownTouch> MouseDownReceived;
        public event Action<PollingGridInputReceiver, PollingPlayerGridInputController.KnownTouch> MouseDragReceived;
        public event Action<PollingGridInputReceiver, PollingPlayerGridInputController.KnownTouch> MouseUpReceived;
        public event Action<PollingGridInputReceiver, PollingPlayerGridInputController.KnownTouch> MouseUpAsButtonReceived;
        public event Action<PollingGridInputReceiver, PollingPlayerGridInputController.KnownTouch> MouseEnterReceived;
        public event Action<PollingGridInputReceiver, PollingPlayerGridInputController.KnownTouch> MouseExitReceived;
        public event Action<PollingGridInputReceiver, PollingPlayerGridInputController.KnownTouch> MouseOverReceived;

        public void ReceiveMouseDown(PollingPlayerGridInputController.KnownTouch touch)
        {
            // The null check skips raising when nothing has subscribed; invoking a null event
            // delegate would throw a NullReferenceException.
            if (MouseDownReceived != null)
                MouseDownReceived(this, touch);
        }

        public void ReceiveMouseDrag(PollingPlayerGridInputController.KnownTouch touch)
        {
            if (MouseDragReceived != null)
                MouseDragReceived(this, touch);
        }

        public void ReceiveMouseUp(PollingPlayerGridInputController.KnownTouch touch)
        {
            if (MouseUpReceived != null)
                MouseUpReceived(this, touch);
        }

        /// <summary>
        /// A release over the receiver that got the press, as a button click.
        /// </summary>
        public void ReceiveMouseUpAsButton(PollingPlayerGridInputController.KnownTouch touch)
        {
            // This event is separate from MouseUpReceived, so a listener gets the click only by
            // subscribing here.
            if (MouseUpAsButtonReceived != null)
                MouseUpAsButtonReceived(this, touch);
        }

        public void ReceiveMouseEnter(PollingPlayerGridInputController.KnownTouch touch)
        {
            if (MouseEnterReceived != null)
                MouseEnterReceived(this, touch);
        }

        public void ReceiveMouseExit(PollingPlayerGridInputController.KnownTouch touch)
        {
            if (MouseExitReceived != null)
                MouseExitReceived(this, touch);
        }

        public void ReceiveMouseOver(PollingPlayerGridInputController.KnownTouch touch)
        {
            if (MouseOverReceived != null)
                MouseOverReceived(this, touch);
        }
    }
}
