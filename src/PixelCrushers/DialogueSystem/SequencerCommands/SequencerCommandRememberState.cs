/*
 * Dialogue sequencer command that saves the named iso object's current state name under
 * PPEFS_PREFIX plus the object name, for SequencerCommandApplyRememberedState to restore.
 */
using Assets.Scripts.Lobby;
using PixelCrushers.DialogueSystem;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandRememberState : SequencerCommand
    {
        /// <summary>
        /// Also read by SequencerCommandApplyRememberedState, so both commands must build keys with
        /// this same prefix.
        /// </summary>
        public const string PPEFS_PREFIX = "STATE_REMEMBERED_";

        private void Start()
        {
            string objName = GetParameter(0);
            if (string.IsNullOrEmpty(objName))
            {
                // An empty name is only logged; the lookup still runs and stops the command if it
                // finds nothing.
                DebugConsole.Log("SequencerCommandRememberState :: Empty objName ");
            }
            var isoObject = BaseIsoFieldController.Instance.GetIsoFieldObjectByName(objName);
            if (isoObject == null)
            {
                Stop();
                return;
            }

            var currentState = (isoObject as AbstractIsoStaticObject).CurrentStateSilent.name;

            UserDataBinder.Instance.SavePrefsModifications(PPEFS_PREFIX + objName, currentState);
            Stop();
        }
    }
}
