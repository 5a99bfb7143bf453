/*
 * Dialogue sequencer command that restores a named iso field object to the state name saved
 * earlier by SequencerCommandRememberState under its prefixed key. It rebuilds the object into
 * that state and sends a set-tile event with the same name.
 */
using Assets.Scripts.Lobby;
using PixelCrushers.DialogueSystem;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandApplyRememberedState : SequencerCommand
    {
        private void Start()
        {
            string objName = GetParameter(0);
            if (string.IsNullOrEmpty(objName))
            {
                DebugConsole.Log("SequencerCommandApplyRememberedState :: Empty objName");
                Stop();
                return;
            }
            var savedState = UserDataBinder.Instance.GetString(SequencerCommandRememberState.PPEFS_PREFIX + objName);
            if (string.IsNullOrEmpty(savedState))
            {
                DebugConsole.Log(string.Format("SequencerCommandApplyRememberedState :: No remembered state for object {0}",
                    objName));
                Stop();
                return;
            }
            var isoObject = BaseIsoFieldController.Instance.GetIsoFieldObjectByName(objName) as AbstractIsoStaticObject;
            if (isoObject == null)
            {
                Stop();
                return;
            }

            // Stop is deferred to the build callback, so the sequence waits until the rebuild
            // finishes, while each early exit above stops at once.
            IsoFieldController.BuildIsoStaticState(isoObject, savedState, -1,
                delegate
                {
                    Stop();
                });

            SequencerCommandSetTile.SendSetTileEvent(isoObject.Name, savedState);
        }
    }
}
