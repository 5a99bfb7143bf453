// Stand-in for the Dialogue System: ConversationController, which walks a conversation: it shows
// each state through the view, follows the first valid NPC response or the player's chosen one, and
// closes the conversation when no response is left.
using System;

namespace PixelCrushers.DialogueSystem
{
    public class ConversationController
    {
        protected ConversationModel model;
        protected ConversationView view;
        protected ConversationState state;
        protected bool alwaysForceResponseMenu;
        private readonly Action<ConversationController> endConversationHandler;

        public bool IsActive { get; private set; }

        public ConversationModel ConversationModel { get { return model; } }

        public ConversationView ConversationView { get { return view; } }

        public ConversationState CurrentState { get { return state; } }

        public virtual string ConversationStartMessageString { get { return "OnConversationStart"; } }

        public virtual string ConversationEndMessageString { get { return "OnConversationEnd"; } }

        /// <summary>
        /// Whether each state is reported to the DialogueManager (and its freeze logger).
        /// </summary>
        protected virtual bool MustSetCurrentStateInManager { get { return true; } }

        /// <summary>
        /// With delayStart the first state is entered by the caller later; otherwise at once.
        /// </summary>
        public ConversationController(ConversationModel model, ConversationView view, bool alwaysForceResponseMenu,
            Action<ConversationController> endConversationHandler, bool delayStart = false)
        {
            this.model = model;
            this.view = view;
            this.alwaysForceResponseMenu = alwaysForceResponseMenu;
            this.endConversationHandler = endConversationHandler;
            IsActive = true;
            view.FinishedSubtitle += OnFinishedSubtitle;
            view.SelectedResponse += OnSelectedResponse;
            if (!delayStart) GotoState(model.FirstState);
        }

        internal void GotoFirstState()
        {
            GotoState(model.FirstState);
        }

        protected void GotoState(ConversationState state)
        {
            if (!IsActive) return;
            this.state = state;
            if (state == null)
            {
                Close();
                return;
            }
            if (MustSetCurrentStateInManager && DialogueManager.HasInstance) DialogueManager.Instance.SetCurrentConversationState(state);
            LogConversationState(state);
            view.StartSubtitle(state.subtitle);
        }

        protected virtual void LogConversationState(ConversationState conversationState)
        {
            if (DialogueManager.HasInstance) DialogueManager.Instance.FreezeConversationLogger.OnConversationState(conversationState);
        }

        protected virtual void OnFinishedSubtitle(object sender, EventArgs e)
        {
            if (!IsActive) return;
            if (state.HasNPCResponse)
            {
                GotoState(model.GetState(state.FirstNPCResponse.destinationEntry));
            }
            else if (state.HasPCResponses)
            {
                if (state.HasPCAutoResponse && !alwaysForceResponseMenu)
                {
                    GotoState(model.GetState(state.PCAutoResponse.destinationEntry));
                }
                else
                {
                    view.StartResponses(state.subtitle, state.pcResponses);
                }
            }
            else
            {
                Close();
            }
        }

        protected virtual void OnSelectedResponse(object sender, SelectedResponseEventArgs e)
        {
            GotoState(model.GetState(e.DestinationEntry));
        }

        public void Close()
        {
            if (!IsActive) return;
            IsActive = false;
            view.FinishedSubtitle -= OnFinishedSubtitle;
            view.SelectedResponse -= OnSelectedResponse;
            view.Close();
            DoEndConversationCallback();
        }

        protected virtual void DoEndConversationCallback()
        {
            if (endConversationHandler != null) endConversationHandler(this);
        }
    }
}
