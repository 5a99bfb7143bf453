/*
 * Sequencer command that receives an IsoActionSequence as its custom parameter in Initialize. In
 * Start it finds the named performer on the iso field and commits the sequence, and it stops
 * itself when the completion callback fires. Each failed check in Start stops the command at once,
 * and all but the missing-field check also log an error. Fast-forward and force-complete requests
 * are forwarded to the character found in Start. The completion callback clears those modes before
 * calling Stop.
 */
using Assets.Scripts.Lobby;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Makes a character perform the action sequence passed as the custom parameter.
    /// </summary>
    public class SequencerCommandDoAction : ExtendedSequencerCommand
    {
        /// <summary>
        /// Null when the custom parameter is not an IsoActionSequence; Start checks for this.
        /// </summary>
        private IsoActionSequence actionSequence;
        /// <summary>
        /// Set only in Start after a successful lookup, so MakeFastForward and ForceComplete do
        /// nothing until then.
        /// </summary>
        private IsoAlive character;

        //-------------------------------------------------

        public SequencerCommandDoAction()
        {

        }

        //-------------------------------------------------

        public override void Initialize(Sequencer sequencer, int durationEntries,
            string endMessage, string[] parameters, object customParam, string fromEntryInfo)
        {
            base.Initialize(sequencer, durationEntries, endMessage, parameters, customParam, fromEntryInfo);
            // The 'as' cast leaves actionSequence null for any other parameter type instead of
            // throwing.
            actionSequence = customParam as IsoActionSequence;
        }

        //-------------------------------------------------

        public override string GetDebugInfo()
        {
            return base.GetDebugInfo() + " sequenceName: " + actionSequence.sequenceName + " performerName: " + actionSequence.performerName;
        }

        /// <summary>
        /// Returns debug info.
        /// </summary>
        /// <param name="fullInfo"><c>fullInfo = true</c> means full info is extracted. <c>false</c> means - only useful info</param>
        public string GetDebugInfo(bool fullInfo)
        {
            if (fullInfo)
                return GetDebugInfo();

            // Short form used by the sequencer debug log: performer "hero" and sequence "wave"
            // give "DoAction(hero,wave)".
            return string.Format("{0}({1},{2})", "DoAction", actionSequence.performerName, actionSequence.sequenceName);
        }

        //-------------------------------------------------

        public void Start()
        {
            if (actionSequence == null)
            {
                SendErrorLog("actionSequence is null");
                Stop();
                return;
            }

            if (string.IsNullOrEmpty(actionSequence.performerName))
            {
                SendErrorLog("actionSequence without performer " + actionSequence.sequenceName);
                Stop();
                return;
            }

            // A sequence with no actions is rejected, so the command never waits on a callback
            // that has nothing to complete.
            if (actionSequence.actions.Length == 0)
            {
                SendErrorLog("Empty action sequence " + actionSequence);
                Stop();
                return;
            }

            // With no field controller there is nothing to act on; the command stops without
            // logging.
            if (IsoFieldController.Instance == null)
            {
                Stop();
                return;
            }

            // An object that exists under this name but is not an IsoAlive also gives null and
            // takes the error path below.
            character = IsoFieldController.Instance.GetIsoFieldObjectByName(actionSequence.performerName) as IsoAlive;
            if (character == null)
            {
                SendErrorLog("Cant find character: " + actionSequence.performerName + " actionSequence: " + actionSequence.sequenceName);
                Stop();
                return;
            }

            // The sequence is committed through the static method with OnCompleted as the
            // callback; the command keeps playing until that callback calls Stop.
            BaseIsoFieldObject.CommitActionSequence(actionSequence, null, OnCompleted);
        }

        //-------------------------------------------------

        protected override void MakeFastForward()
        {
            if (character == null)
                return;
            
            character.MakeFastForward();
        }
        
        //-------------------------------------------------

        protected override void ForceComplete()
        {
            if (character == null)
                return;

            character.ForceCompleteActions();
        }

        //-------------------------------------------------

        private void OnCompleted(IsoAlive character, IsoActionSequence actionSequence)
        {
            // Uses the character passed to the callback, which hides the field of the same name.
            // Fast-forward and force-completion are switched off before stopping.
            if (character != null && isFastForwarding)
                character.StopFastForward();

            if (character != null && isForceCompleting)
                character.StopForceCompletion();

            Stop();
        }
    }
}
