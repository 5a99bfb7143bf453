/*
 * ShowMessage with text sets the done time to the current dialogue time plus the duration, then
 * fills and shows the panel; null or empty text just hides it.
 */
namespace PixelCrushers.DialogueSystem
{

    /// <summary>
    /// Base class that defines a UI panel that shows temporary alert messages.
    /// </summary>
    [System.Serializable]
    public abstract class AbstractUIAlertControls : AbstractUIControls
    {

        protected float alertDoneTime;

        /// <summary>
        /// Strictly later: shown at time 10 for 3 s, IsDone turns true only after 13.
        /// </summary>
        public bool IsDone { get { return (DialogueTime.time > alertDoneTime); } }

        public abstract bool IsVisible { get; }

        public abstract void SetMessage(string message, float duration);

        public void ShowMessage(string message, float duration)
        {
            if (!string.IsNullOrEmpty(message))
            {
                alertDoneTime = DialogueTime.time + duration;
                SetMessage(message, duration);
                Show();
            }
            else
            {
                Hide();
            }
        }
    }

}
