// Stand-in for the Dialogue System: IDialogueUI (what a conversation shows through) and
// AbstractDialogueUI (its base component: continue button and response clicks).
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public interface IDialogueUI
    {
        event EventHandler<SelectedResponseEventArgs> SelectedResponseHandler;

        void Open();
        void Close();
        void ShowSubtitle(Subtitle subtitle);
        void HideSubtitle(Subtitle subtitle);
        void ShowResponses(Subtitle subtitle, Response[] responses, float timeout);
        void HideResponses();
        void ShowAlert(string message, float duration);
        void HideAlert();
    }

    public abstract class AbstractDialogueUI : MonoBehaviour, IDialogueUI
    {
        public event EventHandler<SelectedResponseEventArgs> SelectedResponseHandler;

        public abstract AbstractUIRoot UIRoot { get; }

        /// <summary>
        /// Whether a shown line stays up after its sequence until the continue button.
        /// </summary>
        public virtual bool WaitsForContinue { get { return false; } }

        public virtual void Open()
        {
            UIRoot.Show();
        }

        public virtual void Close()
        {
            UIRoot.Hide();
        }

        public abstract void ShowSubtitle(Subtitle subtitle);
        public abstract void HideSubtitle(Subtitle subtitle);
        public abstract void ShowResponses(Subtitle subtitle, Response[] responses, float timeout);
        public abstract void HideResponses();
        public abstract void ShowAlert(string message, float duration);
        public abstract void HideAlert();

        /// <summary>
        /// The continue button: moves the active conversation on.
        /// </summary>
        public virtual void OnContinue()
        {
            if (DialogueManager.HasInstance && DialogueManager.Instance.ConversationView != null)
            {
                DialogueManager.Instance.ConversationView.OnConversationContinue();
            }
        }

        /// <summary>
        /// A response button was clicked; data is its Response.
        /// </summary>
        public virtual void OnClick(object data)
        {
            var response = data as Response;
            if (response == null || !response.enabled) return;
            if (SelectedResponseHandler != null) SelectedResponseHandler(this, new SelectedResponseEventArgs(response));
        }
    }
}
