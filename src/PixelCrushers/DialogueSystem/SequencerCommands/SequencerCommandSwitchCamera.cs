using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands {

    /// <summary>
    /// SwitchCamera(transformName) - Disables and switches camera during cutscene.
    ///
    /// Parameters:
    ///
    /// 0 - Camera to switch to. Can reference camera by name, tag ("tag:tagname"),
    /// hierarchy ("parent/child/name"), script name ("script:ScriptName"),
    /// inspector name ("inspector:ObjectName"), or relative ("this", "speaker", 
    /// "listener", "player", "other", "target", or "target(tag)").
    /// </summary>
    public class SequencerCommandSwitchCamera : SequencerCommand {

        public SequencerCommandSwitchCamera() {
        }

        /// <summary>Do the command.</summary>
        public void Start() {
            // The subject lookup accepts every reference form listed above. The command must
            // resolve to an object that also has a Camera component.
            var subs = GetSubject(0);
            var cam = (subs != null) ? subs.GetComponent<Camera>() : null;
            if (cam != null) {
                if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: SwitchCamera({1})", new System.Object[] { DialogueDebug.Prefix, cam.name }));
                Sequencer.SwitchCamera(cam);
            }
            else {
                // A missing camera is reported only when warning logging is on; otherwise it fails
                // silently.
                if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Sequencer: SwitchCamera({1}): Camera not found.", new System.Object[] { DialogueDebug.Prefix, GetParameter(0) }));
            }
            // The command ends at once in both branches.
            Stop();
        }

    }
}
