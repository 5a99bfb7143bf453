// Stand-in for the Dialogue System: ConversationView, which plays one state of a conversation: it
// shows the subtitle through the dialogue UI (or the bark UI), runs the entry's sequence and its
// iso action sequences through the Sequencer, waits for the continue button where the UI has one,
// and shows the player's responses.
using System;
using System.Globalization;
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class ConversationView : MonoBehaviour
    {
        protected IDialogueUI ui;
        protected AbstractBarkConversationUI barkUI;
        protected Sequencer sequencer;
        protected DisplaySettings settings;
        protected Subtitle lastSubtitle;
        protected Subtitle _subtitle;
        protected Coroutine currentSubtitleDelayCoroutine;

        private bool waitForContinue;
        private bool isFastForward;
        private bool isForceCompleting;
        private bool finishOnBlobTimeOut;
        private bool isSubtitleShown;
        private bool isClosed;

        public event EventHandler FinishedSubtitle;
        public event EventHandler<SelectedResponseEventArgs> SelectedResponse;

        /// <summary>
        /// A view shows lines either through the dialogue UI or, for bark conversations (ui null),
        /// through the bark UI, whose blob timeout then ends each line.
        /// </summary>
        public void Initialize(IDialogueUI ui, AbstractBarkConversationUI barkUI, Sequencer sequencer, DisplaySettings settings)
        {
            this.ui = ui;
            this.barkUI = barkUI;
            this.sequencer = sequencer;
            this.settings = settings ?? new DisplaySettings();
            if (ui != null) ui.SelectedResponseHandler += OnSelectedResponse;
        }

        public void StartSubtitle(Subtitle subtitle)
        {
            lastSubtitle = subtitle;
            _subtitle = subtitle;
            waitForContinue = false;
            isFastForward = false;
            isForceCompleting = false;
            bool show = ShouldShowSubtitle(subtitle);
            finishOnBlobTimeOut = show && ui == null && barkUI != null;
            isSubtitleShown = show;
            if (show) ShowSubtitle(subtitle);
            sequencer.PlaySequence(GetSequence(subtitle, show),
                (subtitle.speakerInfo != null) ? subtitle.speakerInfo.transform : null,
                (subtitle.listenerInfo != null) ? subtitle.listenerInfo.transform : null,
                subtitle.debugEntryInfo, OnSequenceFinished);
            QueueActionSequences(subtitle);
        }

        public void StartResponses(Subtitle subtitle, Response[] responses)
        {
            if (ui != null)
            {
                ui.ShowResponses(subtitle, responses, settings.responseTimeout);
            }
            else if (barkUI != null)
            {
                barkUI.ShowResponses(subtitle, responses, settings.responseTimeout);
            }
        }

        /// <summary>
        /// The continue button: a line waiting for it ends; a line whose sequence still runs has
        /// its commands completed first.
        /// </summary>
        public virtual void OnConversationContinue()
        {
            if (_subtitle == null) return;
            if (waitForContinue || !sequencer.IsPlaying)
            {
                FinishSubtitle();
                return;
            }
            isForceCompleting = true;
            sequencer.ForceComplete();
        }

        public virtual void Close()
        {
            if (isClosed) return;
            isClosed = true;
            if (ui != null)
            {
                if (_subtitle != null && isSubtitleShown) ui.HideSubtitle(_subtitle);
                ui.HideResponses();
                ui.SelectedResponseHandler -= OnSelectedResponse;
            }
            _subtitle = null;
            sequencer.StopAll();
        }

        protected virtual void ShowSubtitle(Subtitle subtitle)
        {
            if (ui != null) ui.ShowSubtitle(subtitle);
        }

        protected bool ShouldShowSubtitle(Subtitle subtitle)
        {
            if (subtitle == null || subtitle.formattedText == null || string.IsNullOrEmpty(subtitle.formattedText.text)) return false;
            bool isPlayer = subtitle.speakerInfo != null && subtitle.speakerInfo.IsPlayer;
            return isPlayer ? settings.showPCSubtitles : settings.showNPCSubtitles;
        }

        protected virtual void onBlobTimeOut()
        {
        }

        protected virtual void FinishSubtitle()
        {
            if (_subtitle != null && ui != null && isSubtitleShown) ui.HideSubtitle(_subtitle);
            EndSubtitle();
        }

        protected void BarkFinishSubtitle()
        {
            EndSubtitle();
        }

        private void EndSubtitle()
        {
            if (_subtitle == null) return;
            _subtitle = null;
            waitForContinue = false;
            sequencer.StopSequence();
            if (FinishedSubtitle != null) FinishedSubtitle(this, EventArgs.Empty);
        }

        private void OnSequenceFinished()
        {
            if (_subtitle == null || finishOnBlobTimeOut) return;
            var dialogueUI = ui as AbstractDialogueUI;
            if (!isForceCompleting && dialogueUI != null && dialogueUI.WaitsForContinue && isSubtitleShown)
            {
                waitForContinue = true;
                return;
            }
            FinishSubtitle();
        }

        private void OnSelectedResponse(object sender, SelectedResponseEventArgs e)
        {
            ui.HideResponses();
            if (SelectedResponse != null) SelectedResponse(this, e);
        }

        /// <summary>
        /// The entry's sequence, or the default one for a shown line without its own; {{end}} is
        /// the time the text needs to be read.
        /// </summary>
        private string GetSequence(Subtitle subtitle, bool shown)
        {
            var sequence = subtitle.sequence;
            if (string.IsNullOrEmpty(sequence) || sequence.Trim().Length == 0)
            {
                sequence = shown ? settings.defaultSequence : string.Empty;
            }
            var end = Mathf.Max(settings.minSubtitleSeconds, subtitle.formattedText.text.Length / Mathf.Max(1f, settings.subtitleCharsPerSecond));
            // Only {{end}} is replaced in this stub; the Dialogue System also fills in other
            // sequence keywords, such as {{default}}, which it replaces with the default sequence.
            return sequence.Replace("{{end}}", end.ToString(CultureInfo.InvariantCulture));
        }

        private void QueueActionSequences(Subtitle subtitle)
        {
            if (subtitle.dialogueEntry == null || subtitle.dialogueEntry.actionSequenceSelector == null) return;
            var actionSequences = subtitle.dialogueEntry.actionSequenceSelector.ActualActionSequences;
            if (actionSequences == null) return;
            foreach (var actionSequence in actionSequences)
            {
                float delay;
                float.TryParse(actionSequence.delay, NumberStyles.Float, CultureInfo.InvariantCulture, out delay);
                sequencer.QueueCommand(new QueuedSequencerCommand("DoAction", new string[0], delay, null,
                    actionSequence.duration, actionSequence.endMessage, false, actionSequence, subtitle.debugEntryInfo));
            }
        }
    }
}
