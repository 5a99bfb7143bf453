/*
 * Sets a named state on an iso character or creature for a given time and ends immediately; empty
 * names, a missing object or a refused state change are logged.
 */
using Assets.Scripts.Lobby;

namespace PixelCrushers.DialogueSystem.SequencerCommands {

    /// <summary>
    /// Commands change state iso character or creature.
    ///
    /// Parameters:
    ///
    /// 0 - characterName or creatureName;
    /// 1 - stateName;
    /// 2 - durationSeconds -1 for infinity.
    /// </summary>
    public class SequencerCommandChangeIsoAliveState : SequencerCommand {

        public SequencerCommandChangeIsoAliveState() {
        }

        public void Start()
        {
            string name = GetParameter(0);
            string stateName = GetParameter(1);
            // Defaults to -1, which the summary documents as an unlimited duration.
            float durationSeconds = GetParameterAsFloat(2, -1);
			
            if (string.IsNullOrEmpty(name)) {
                SendErrorLog("Name is null or empty");

                Stop();
                return;
            }

            if (string.IsNullOrEmpty(stateName)) {
                SendErrorLog("State name is null or empty");

                Stop();
                return;
            }

            // Because of the `as` cast, an object found by name but not an IsoAlive fails the same
            // way as a missing one.
            var isoAlive = BaseIsoFieldController.Instance.GetIsoFieldObjectByName(name) as IsoAlive;
			
            if (isoAlive == null) {
                SendErrorLog("Failed to get isoAlive: " + name);

                Stop();
                return;
            }

            // A false return is only logged; Stop below still runs.
            if (!isoAlive.SetState(stateName, durationSeconds)) {
                SendErrorLog("Failed to change state of isoAlive " + name + " state " + stateName);
            }

            Stop();
        }
    }
}
