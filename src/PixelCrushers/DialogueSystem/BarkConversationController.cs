/*
 * Runs a bark conversation only once every participating character has stopped what it was doing.
 * The constructor asks the main actor and each additional actor to cancel its current action. Each
 * cancellation callback records that its actor is idle and calls TryStartConversation. That method
 * enters the model's first state only when nothing is paused, no state has begun and all actors
 * are idle, and then broadcasts an Idle.Start game event. After each subtitle the controller
 * follows a random NPC response or an automatic PC response, or closes; on end it hands itself to
 * the owner's callback.
 */
using System;
using Assets.Scripts.Lobby;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class BarkConversationController : ConversationController
    {
        /// <summary>
        /// Starts true so that a main actor who cannot be found does not block the start; it is set
        /// to false while that actor's cancellation is pending.
        /// </summary>
        private bool actorIdle = true;
        public string actorName;

        public string[] additionalActorsNames;
        /// <summary>
        /// Counts additional actors that are idle or missing; the conversation may start once this
        /// equals additionalActorsNames.Length.
        /// </summary>
        private int additionalActorsIdleCount;

        private Action<BarkConversationController> endBarkConversationCallback;
        private bool isPaused;

        /// <summary>
        /// Set when TryStartConversation is called while paused, so that ResumeBarkConversation can
        /// retry the start once.
        /// </summary>
        private bool wasAttemptToStart;
        private bool startedByUser;

        public BarkConversationController(ConversationModel model, ConversationView view, bool alwaysForceResponseMenu,
            Action<BarkConversationController> endBarkConversationCallback, string actorName, string[] additionalActorsNames, bool startedByUser) : base(
            model, view, alwaysForceResponseMenu, null, true)
        {
            this.endBarkConversationCallback = endBarkConversationCallback;
            this.actorName = actorName;
            this.additionalActorsNames = additionalActorsNames;
            this.startedByUser = startedByUser;

            var actor = IsoFieldController.Instance.GetIsoFieldObjectByName(actorName) as IsoAlive;
            if (actor != null)
            {
                actorIdle = false;
                // The callback may run at any later time; it marks the main actor idle and retries
                // the start.
                actor.CancelAction(() =>
                {
                    actorIdle = true;
                    TryStartConversation();
                });
            }
            else
            {
                DebugConsole.Log("Failed to get IsoAlive " + actorName, LogType.Error, true);
            }

            additionalActorsIdleCount = 0;
            if (additionalActorsNames != null)
            {
                // Example: two additional names, one of which is not found. The missing one is
                // counted at once (count 1). When the other actor's cancel callback runs, the
                // count reaches 2, which equals Length, so the start waits only on the main
                // actor's callback.
                for (int i = additionalActorsNames.Length - 1; i >= 0; i--)
                {
                    actor = IsoFieldController.Instance.GetIsoFieldObjectByName(additionalActorsNames[i]) as IsoAlive;
                    if (actor != null)
                    {
                        actor.CancelAction(() =>
                        {
                            additionalActorsIdleCount++;
                            TryStartConversation();
                        });
                    }
                    else
                    {
                        // Missing actors are counted as idle so they do not hold the conversation
                        // back.
                        DebugConsole.Log("Failed to get IsoAlive " + additionalActorsNames[i], LogType.Error, true);
                        additionalActorsIdleCount++;
                    }
                }
            }

            // Covers the case where no callback is pending, such as when no actor was found at
            // all. The guards in TryStartConversation make this extra call do nothing if the start
            // is not ready or has already happened.
            TryStartConversation();
        }

        public override string ConversationStartMessageString => "OnBarkConversationStart";

        public override string ConversationEndMessageString => "OnBarkConversationEnd";

        protected override bool MustSetCurrentStateInManager
        {
            get { return false; }
        }

        /// <summary>
        /// Closes the conversation, then clears each actor's queued action sequence and cancels its
        /// action with a null callback, so the cancellations trigger no start attempt.
        /// </summary>
        public void CloseAndResetCharacters()
        {
            Close();

            var isoFieldController = BaseIsoFieldController.Instance;
            // Without an iso field controller the characters cannot be looked up, so only the
            // close happens.
            if (isoFieldController == null)
                return;

            var actor = isoFieldController.GetIsoFieldObjectByName(actorName) as IsoAlive;

            if (actor == null)
            {
                DebugConsole.Log("There is no isoAlive " + actorName, LogType.Error, true);
            }
            else
            {
                actor.ClearCurrentActionSequence();
                actor.CancelAction(null);
            }

            if (additionalActorsNames == null)
                return;

            for (int i = 0; i < additionalActorsNames.Length; i++)
            {
                actor = isoFieldController.GetIsoFieldObjectByName(additionalActorsNames[i]) as IsoAlive;
                if (actor == null)
                {
                    DebugConsole.Log("There is no isoAlive " + additionalActorsNames[i], LogType.Error, true);
                    continue;
                }

                actor.ClearCurrentActionSequence();
                actor.CancelAction(null);
            }
        }

        public bool TryInterrupt()
        {
            // With no current entry there is nothing to protect, so this returns true without
            // closing.
            if (state == null || state.subtitle == null || state.subtitle.dialogueEntry == null)
                return true;
            // An entry marked as not interruptible keeps the bark running, and the caller gets
            // false.
            if (!state.subtitle.dialogueEntry.canBeInterrupted)
            {
                DebugConsole.Log("IMPLEMENT ME bark interruption fail action", LogType.Warning, true);
                return false;
            }
            Close();
            return true;
        }

        public void PauseBarkConversation()
        {
            // The view is cast to BarkConversationView; it hides the current blob and pauses its
            // sequencer.
            isPaused = true;
            (view as BarkConversationView).PauseBarkConversation();
        }

        public void ResumeBarkConversation()
        {
            isPaused = false;
            (view as BarkConversationView).ResumeBarkConversation();
            // Replays at most one start attempt that was blocked by the pause.
            if (wasAttemptToStart)
            {
                wasAttemptToStart = false;
                TryStartConversation();
            }
        }

        private void TryStartConversation()
        {
            if (isPaused)
            {
                wasAttemptToStart = true;
                return;
            }

            // Once a state exists the conversation has started, so later idle callbacks that
            // arrive here do nothing.
            if (state != null)
                return;
            if (!actorIdle)
                return;
            // Every additional actor must be idle or missing before the first state is entered.
            if (additionalActorsNames != null && additionalActorsIdleCount != additionalActorsNames.Length)
                return;

            GotoState(model.FirstState);

            // The idle event is sent only after the first state has actually been entered.
            SendIdleEvent(startedByUser, model);
        }

        protected override void LogConversationState(ConversationState conversationState)
        {
        }

        protected override void OnFinishedSubtitle(object sender, EventArgs e)
        {
            if (state.HasNPCResponse)
            {
                // Random.Range with int arguments excludes the upper bound, so with 3 NPC
                // responses the index is 0, 1 or 2, each equally likely.
                GotoState(model.GetState(state.npcResponses[UnityEngine.Random.Range(0, state.npcResponses.Length)].destinationEntry));
            }
            else if (state.HasPCResponses)
            {
                // The automatic PC response is followed unless the menu is forced; even when it is
                // forced, the automatic response is still followed if the first response leads to
                // a group entry.
                if (state.HasPCAutoResponse && (!alwaysForceResponseMenu || state.pcResponses[0].destinationEntry.isGroup))
                {
                    GotoState(model.GetState(state.PCAutoResponse.destinationEntry));
                }
                else
                {
                    DebugConsole.Log("Responces not implemented", LogType.Error, true);
                    // Otherwise an error is logged and the response menu is handed to the view.
                    view.StartResponses(state.subtitle, state.pcResponses);
                }
            }
            else
            {
                // No responses remain, so the bark ends here.
                Close();
            }
        }

        protected override void DoEndConversationCallback()
        {
            if (endBarkConversationCallback != null)
            {
                // Passes this controller so the owner can tell which bark finished.
                endBarkConversationCallback(this);
            }
        }

        private void SendIdleEvent(bool startedByUser, ConversationModel model)
        {
            // Builds an Idle.Start event whose IdleEventType is StartedByUser or
            // StartedByCharacter, tagged with the conversation and actor names. RegisterGameEvent
            // is called with that name on every send.
            var gameEventManager = (UnityUtils.GameEventModule.GameEventManager)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(UnityUtils.GameEventModule.GameEventManager));

            UnityUtils.GameEventModule.GameEventsArgs gameEventsArgs = new UnityUtils.GameEventModule.GameEventsArgs(null);
            gameEventsArgs.SetArg("Type", "IsoActionEvent");
            gameEventsArgs.SetArg("IsoActionEventType", "Idle");
            gameEventsArgs.SetArg("IdleEventType", startedByUser ? "StartedByUser" : "StartedByCharacter");
            gameEventsArgs.SetArg("ConversationName", model.conversationName);
            gameEventsArgs.SetArg("ActorName", actorName);
            gameEventManager.Notify(gameEventManager.RegisterGameEvent("Idle.Start"), gameEventsArgs, false);
        }
    }
}
