/*
 * Adapts the conversation view for barks by sending subtitles to the bark UI along with a timeout
 * callback. When a blob times out, it is hidden and the subtitle is finished.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class BarkConversationView : ConversationView
    {
        private bool blobTimedOut = false;
        private bool sequencerCompleted = false;

        /// <summary>
        /// Continue requests are ignored by bark conversations.
        /// </summary>
        public override void OnConversationContinue()
        {
            // Do nothing
        }

        public void PauseBarkConversation()
        {
            // The blob is hidden rather than frozen; ResumeBarkConversation shows the same
            // subtitle again through a new blob.
            barkUI.HideSubtitle(lastSubtitle);
            sequencer.PauseSequencer();
        }

        public void ResumeBarkConversation()
        {
            if (ShouldShowSubtitle(lastSubtitle))
            {
                barkUI.ShowSubtitle(lastSubtitle, onBlobTimeOut);
            }

            sequencer.ResumeSequencer();
        }

        protected override void ShowSubtitle(Subtitle subtitle)
        {
            // Cancels any pending delayed display so the subtitle is not shown a second time
            // later.
            if (currentSubtitleDelayCoroutine != null)
            {
                StopCoroutine(currentSubtitleDelayCoroutine);
                currentSubtitleDelayCoroutine = null;
            }
            barkUI.ShowSubtitle(subtitle, onBlobTimeOut);
        }

        protected override void onBlobTimeOut()
        {
            barkUI.HideSubtitle(lastSubtitle);
            FinishSubtitle();
        }

        public override void Close()
        {
            // Hides the current blob before the base close runs.
            if (_subtitle != null)
            {
                barkUI.HideSubtitle(_subtitle);
            }
            base.Close();
        }

        protected override void FinishSubtitle()
        {
            BarkFinishSubtitle();
        }
    }
}
