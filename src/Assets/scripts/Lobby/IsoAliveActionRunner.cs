/*
 * Plays a sequence of action parameters on one IsoAlive, one step at a time. RunActionSequence
 * stores the sequence and callbacks, fires the start callback and dispatches the first step. Each
 * step hands work to the IsoAlive, whose ActionComplete event (subscribed in the constructor)
 * advances the index and dispatches the next step, until the list ends and the completion callback
 * fires. While paused, a completion is remembered and replayed on resume instead of advancing.
 * HardCancel drops the sequence without firing either callback.
 */
using System;

namespace Assets.Scripts.Lobby
{
    public class IsoAliveActionRunner
    {
        IsoAlive isoAlive;
        IsoActionSequence currentActionSequence;

        /// <summary>
        /// Index of the step being run; reset to 0 on start and incremented before each later
        /// dispatch.
        /// </summary>
        int actionInd;

        System.Action<IsoAlive, IsoActionSequence> onActionSequenceCompleted;
        System.Action<IsoAlive, IsoActionSequence> onActionSequenceStarted;

        public IsoAliveActionRunner(IsoAlive isoAlive)
        {
            this.isoAlive = isoAlive;
            isoAlive.ActionComplete += OnActionCompleted;
        }

        public bool IsActiveSequence
        {
            get { return currentActionSequence != null; }
        }

        bool isPaused;
        /// <summary>
        /// Set when a step completes while paused, so that ResumeActionRunner advances exactly once
        /// for it.
        /// </summary>
        bool tryDoNextOnResume;

        public void RunActionSequence(IsoActionSequence actionSequence, System.Action<IsoAlive, IsoActionSequence> onActionSequenceStarted, System.Action<IsoAlive, IsoActionSequence> onActionSequenceCompleted)
        {
            // A sequence addressed to another performer name is ignored: the running sequence is
            // kept and no callback fires.
            if (actionSequence.performerName != isoAlive.Name)
            {
                DebugConsole.Log("wrong performer");
                return;
            }
            // A running sequence is finished first, so its completion callback fires with the old
            // sequence before the new callbacks are stored.
            if (currentActionSequence != null)
            {
                CompleteActionSequence();
            }

            this.onActionSequenceCompleted = onActionSequenceCompleted;
            this.onActionSequenceStarted = onActionSequenceStarted;
            currentActionSequence = actionSequence;
            // Being paused only logs here; the first step still starts at once, and only the
            // advances after later completions wait for resume.
            if (isPaused)
            {
                DebugConsole.Log("ActionRunner is paused");
            }

            StartCurrentActionSequence();
        }

        /// <summary>
        /// Clears the sequence and callbacks without invoking them and without stopping what the
        /// IsoAlive is doing; when that action later completes, DoNextAction finds no sequence and
        /// returns.
        /// </summary>
        public void HardCancel()
        {
            this.currentActionSequence = null;
            this.onActionSequenceCompleted = null;
            this.onActionSequenceStarted = null;
        }

        public void PauseActionRunner()
        {
            isPaused = true;
        }
        public void ResumeActionRunner()
        {
            isPaused = false;
            if (tryDoNextOnResume)
            {
                tryDoNextOnResume = false;
                TryDoNext();
            }
        }

        /// <summary>
        /// Starts the current sequence from the first action after firing the start callback.
        /// </summary>
        void StartCurrentActionSequence()
        {
            if (onActionSequenceStarted != null)
            {
                onActionSequenceStarted(isoAlive, currentActionSequence);
            }

            actionInd = 0;
            DoNextAction();     
        }

        /// <summary>
        /// Cancel steps pass this to CancelAction, so a cancel advances the sequence the same way a
        /// normal completion does.
        /// </summary>
        void OnActionCanceled()
        {
            OnActionCompleted(isoAlive);
        }

        /// <summary>
        /// The fieldObject argument is ignored: any ActionComplete from the IsoAlive counts as
        /// completion of the current step.
        /// </summary>
        void OnActionCompleted(IsoFieldObject fieldObject)
        {
            if (isPaused)
            {
                tryDoNextOnResume = true;
                return;
            }

            TryDoNext();
        }

        void TryDoNext()
        {
            actionInd++;
            DoNextAction();
        }

        /// <summary>
        /// Callbacks and sequence are saved to locals and the fields cleared before invoking, so a
        /// completion callback that starts a new sequence through RunActionSequence is not wiped
        /// afterwards.
        /// </summary>
        void CompleteActionSequence ()
        {
            var onComplete = onActionSequenceCompleted;
            var _currentActionSequence = currentActionSequence;

            this.onActionSequenceCompleted = null;
            this.onActionSequenceStarted = null;
            this.currentActionSequence = null;

            if (onComplete != null)
            {
                onComplete(isoAlive, _currentActionSequence);
            }
        }

        void DoNextAction ()
        {
            if (currentActionSequence == null)
            {
                return;
            }

            // Example: with 3 actions, the index reaching 3 completes the sequence; an empty array
            // completes right after the start callback.
            if (actionInd >= currentActionSequence.actions.Length)
            {
                CompleteActionSequence();
                return;
            }
          
            IsoActionParams action = currentActionSequence.actions[actionInd];
            // Null entries are skipped by recursing through TryDoNext, one call level per
            // consecutive null.
            if (action == null)
            {
                TryDoNext();
                return;
            }

            switch (action.actionType)
            {
                case IsoActionParams.IsoActionType.animate:
                    isoAlive.DoActionAnimate(action.trigger);
                    break;
                case IsoActionParams.IsoActionType.move:
                    int toX = action.x;
                    int  toY = action.y;
                    // The random search is centred on the performer's position rounded to whole
                    // tiles; if no tile is found, the step's fixed x and y are kept.
                    if (action.randomRadiusMin > 0 && action.randomRadiusMax > 0)
                    {
                        var tile = IsoFieldController.Instance.GetRandomTileInRadius(UnityEngine.Mathf.RoundToInt(isoAlive.isoObject.positionX), UnityEngine.Mathf.RoundToInt(isoAlive.isoObject.positionY), action.randomRadiusMin, action.randomRadiusMax);
                        if (tile != null)
                        {
                            toX = tile.x;
                            toY = tile.y;
                        }
                    }

                    // During an active conversation the straight-line tile distance chooses the
                    // manner: for example 35 tiles teleports, 25 moves with the "run" trigger, and
                    // 10 uses the step's own trigger.
                    if (PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive)
                    {
                        var singleTile = isoAlive.GetTile();
                        var distance = UnityEngine.Vector3.Magnitude(new UnityEngine.Vector3(toX, toY) - new UnityEngine.Vector3(singleTile.x, singleTile.y));
                        if (distance >= 31)
                        {
                            isoAlive.DoActionTeleportOnTile(toX, toY, action.direction);
                        }
                        else if (distance >= 21)
                        {
                            isoAlive.DoActionMove(toX, toY, "run", action.time, action.direction);
                        }
                        else
                        {
                            isoAlive.DoActionMove(toX, toY, action.trigger, action.time, action.direction);
                        }
                    }
                    else
                    {
                        isoAlive.DoActionMove(toX, toY, action.trigger, action.time, action.direction);
                    }
                    break;
                case IsoActionParams.IsoActionType.rotate:
                    // Only the y angle is set, and the step's time is not used; a fixed 0.3 is
                    // passed instead.
                    isoAlive.RotateWithAnim(new UnityEngine.Vector3(0f, action.direction), 0.3f);
                    break;
                case IsoActionParams.IsoActionType.teleportOnTile:
                    isoAlive.DoActionTeleportOnTile(action.x, action.y, action.direction);
                    break;
                case IsoActionParams.IsoActionType.cancel:
                    // This step advances only when CancelAction invokes OnActionCanceled.
                    isoAlive.CancelAction(OnActionCanceled);
                    break;
                case IsoActionParams.IsoActionType.switchRig:
                    isoAlive.PlayOneShotRig(action.trigger);
                    break;
                case IsoActionParams.IsoActionType.switchToDefaultRig:
                    isoAlive.StopOneShotRig();
                    break;
                case IsoActionParams.IsoActionType.setAnimBool:
                    isoAlive.SetAnimBool(action.trigger, action.boolParam);
                    break;
                case IsoActionParams.IsoActionType.crossFade:
                    isoAlive.DoCrossFade(action.trigger, action.time);
                    break;
                // Kinds with no case, such as integer values missing from the enum, are logged and
                // treated as completed at once so the sequence does not stall.
                default:
                    DebugConsole.Log("Unknown action: " + action.actionType.ToString(), UnityEngine.LogType.Error, false);
                    OnActionCompleted(isoAlive);
                    break;
            }
        }
    }
}
