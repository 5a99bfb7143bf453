using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands {

    /// <summary>
    /// Command for camera focusing on a specific isoObject or OneShotAnim, can modify focus with screen point.
    ///
    /// Parameters:
    ///
    /// 0 - focusObjectName;
    /// 1 - focusObjectType typeof(isoObject), typeof(oneShotAnim);
    /// 2 - point coordinate X;
    /// 3 - point coordinate Y;
    /// 4 - extra time delay in seconds after focus or -1 for infinity;
    /// 5 - find topmost iso object if focusObject is iso object type.
    /// </summary>
    public class SequencerCommandFocusCameraOn : SequencerCommandCameraCommand {

        public SequencerCommandFocusCameraOn() {
        }

        public void Start() {

            var targetController = CameraController;

            // A missing controller ends the command without a log.
            if (targetController == null) {
                Stop();
                return;
            }

            // The type defaults to isoObject. A null transform goes to the controller, and the
            // failure message then names it.
            var focusTransform = GetTargetTransform(GetParameter(0), GetParameter(1, ISO_OBJECT_TYPE));

            float pointXScreen = GetParameterAsFloat(2);
            float pointYScreen = GetParameterAsFloat(3);

            // The default -1 means infinite delay per the parameter list, so the command ends only
            // through the callback.
            float extraTimeDelay = GetParameterAsFloat(4, -1);

            // Topmost lookup applies only to isoObject targets.
            bool topmost = GetParameterAsBool(5);

            bool result = targetController.TryFocusOnObjectSmooth(focusTransform, OnFocusedOnObject, new Vector3(pointXScreen, pointYScreen), extraTimeDelay, topmost);

            if (!result) {
                string e = "Failed to do FocusCameraOn, ";

                if (targetController.IsFocusing)
                    e += "camera is focusing right now, ";

                if (targetController.IsZooming)
                    e += "camera is zooming right now, ";

                if (targetController.IsFollowing)
                    e += "camera is following right now, ";

                if (focusTransform == null)
                    e += "focusTransform is null, ";

                SendErrorLog(e);

                // On success Stop is deferred to OnFocusedOnObject.
                Stop();
            }
        }

        private void OnFocusedOnObject() {
            Stop();
        }
    }
}
