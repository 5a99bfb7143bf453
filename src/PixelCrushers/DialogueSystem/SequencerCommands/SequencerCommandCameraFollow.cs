/*
 * Starts the camera following an iso object or one-shot animation, offset by a screen point, and
 * ends in the same frame whether or not following began. Parameter 1 defaults to the iso object
 * type, and both offset values default to 0.
 */
using IsoTools;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands {

    /// <summary>
    /// Commands the camera to start follow.
    /// </summary>
    public class SequencerCommandCameraFollow : SequencerCommandCameraCommand {

        public SequencerCommandCameraFollow() {
        }

        public void Start() {

            var targetController = CameraController;
            if (targetController == null) {
                Stop();
                return;
            }

            var focusTransform = GetTargetTransform(GetParameter(0), GetParameter(1, ISO_OBJECT_TYPE));

            float pointXScreen = GetParameterAsFloat(2, 0);
            float pointYScreen = GetParameterAsFloat(3, 0);

            bool isRelativeUp = GetParameterAsBool(4, false);

            bool result = targetController.TryFollowObject(focusTransform, new Vector3(pointXScreen, pointYScreen), isRelativeUp);

            // A false result is explained by appending each blocking state found on the
            // controller, plus a null target if that is the case.
            if (!result) {
                string e = "Failed to do CameraFollow, ";

                if (targetController.IsFocusing)
                    e += "camera is focusing right now, ";

                if (targetController.IsFollowing) {
                    e += "camera is following right now " + targetController.CurrentFollowTarget.name + ", ";
                }

                if (focusTransform == null)
                    e += "focusTransform is null, ";

                SendErrorLog(e);
            }

            // Reached on both paths, so the sequencer never waits for the follow itself.
            Stop();
        }
    }
}
