using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands {
    /// <summary>
    /// Base for commands that react to fast-forward, force-complete, pause and resume. The flags
    /// guard each hook so repeated requests do not call it twice.
    /// </summary>
    public abstract class ExtendedSequencerCommand : SequencerCommand {

        protected bool isFastForwarding = false;
        protected bool isForceCompleting = false;
        protected bool isPaused = false;

        protected ExtendedSequencerCommand() {
        }

        /// <summary>
        /// Catch fast forward command.
        /// </summary>
        public void StartFastForward() {
            // Fast forward is ignored once force completion has begun, but force completion may
            // still follow a fast forward.
            if (isFastForwarding || isForceCompleting) {
                return;
            }

            isFastForwarding = true;
            MakeFastForward();
        }

        /// <summary>
        /// Catch force completion command.
        /// </summary>
        public void StartForceCompletion() {
            // Neither flag is reset in this class, so each of these hooks runs at most once per
            // command.
            if (isForceCompleting) {
                return;
            }

            isForceCompleting = true;
            ForceComplete();
        }

        /// <summary>
        /// Catch pause command.
        /// </summary>
        public void PauseCommand() {
            // Pause and resume alternate, and a repeated request in the same state is a no-op.
            if (isPaused) {
                return;
            }

            isPaused = true;
            PauseAction();
        }

        /// <summary>
        /// Catch resume command.
        /// </summary>
        public void ResumeCommand() {
            if (!isPaused) {
                return;
            }

            isPaused = false;
            ResumeAction();
        }

        /// <summary>
        /// Override method for debugging.
        /// </summary>
        /// <returns>Some info about command internal state.</returns>
        public virtual string GetDebugInfo() {
            var command = $"{GetType().Name} isPaused: {isPaused}  isFastForwarding: {isFastForwarding}" +
                          $" isForceCompleting: {isForceCompleting}";

            return $"{command} parameters {GetParameters()}";
        }

        /// <summary>
        /// Override method for reaction to fast forward command.
        /// </summary>
        protected virtual void MakeFastForward() {
        }

        /// <summary>
        /// Override method for reaction to force complete command.
        /// </summary>
        protected virtual void ForceComplete() {
        }

        /// <summary>
        /// Override method for reaction to pause command.
        /// </summary>
        protected virtual void PauseAction() {
        }

        /// <summary>
        /// Override method for reaction to resume command.
        /// </summary>
        protected virtual void ResumeAction() {
        }
    }
}
