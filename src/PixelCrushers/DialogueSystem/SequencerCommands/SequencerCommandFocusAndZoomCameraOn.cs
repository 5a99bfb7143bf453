/*
 * Smoothly focuses and zooms the camera onto a named iso object or one-shot animation, offset by a
 * screen point. It keeps the sequencer waiting until the controller reports that the focus has
 * finished. The zoom string chooses between percent mode and absolute size mode. If the controller
 * refuses the request, the command logs the blocking states and ends at once.
 */
using IsoTools;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands {

    /// <summary>
    /// Commands the camera to focus on point with zoom smoothly.
    ///
    /// Parameters:
    /// 
    /// 0 - zoomPercent or zoomSize;
    /// 1 - focusObjectName;
    /// 2 - focusObjectType typeof(isoObject), typeof(oneShotAnim);
    /// 3 - point coordinate X;
    /// 4 - point coordinate Y;
    /// 5 - extra time delay in seconds after focus or -1 for infinity;
    /// 6 - find topmost isoObject if focusObject is isoObject type.
    /// </summary>
    public class SequencerCommandFocusAndZoomCameraOn : SequencerCommandCameraCommand {

        public SequencerCommandFocusAndZoomCameraOn() {
        }

        public void Start() {

            var targetController = CameraController;

            if (targetController == null) {
                Stop();
                return;
            }

            float zoomPercent;
            float zoomSize;
            // A missing parameter defaults to "50%". An unparsable value falls back to percent 50,
            // overriding whatever TryParse left in the output.
            var zoomString = GetParameter(0, "50%");
            if (!TryGetZoomValue(zoomString, out zoomPercent, out zoomSize)) {
                SendErrorLog("Failed to parse zoom value: " + zoomString);
                zoomPercent = 50;
            }

            var focusTransform = GetTargetTransform(GetParameter(1), GetParameter(2, ISO_OBJECT_TYPE));

            float pointXScreen = GetParameterAsFloat(3);
            float pointYScreen = GetParameterAsFloat(4);

            float timeDelay = GetParameterAsFloat(5, -1);

            bool topmost = GetParameterAsBool(6);

            // A NaN percent means a plain number was given. For example, "200" calls with size 200
            // and false, while "30%" calls with percent 30 and true.
            bool result = float.IsNaN(zoomPercent)
                ? targetController.TryFocusAndZoomSmooth(focusTransform, zoomSize, false, OnFocusedOnObject, new Vector3(pointXScreen, pointYScreen), timeDelay, topmost)
                : targetController.TryFocusAndZoomSmooth(focusTransform, zoomPercent, true, OnFocusedOnObject, new Vector3(pointXScreen, pointYScreen), timeDelay, topmost);

            if (!result) {
                string e = "Failed to do FocusAndZoomCameraOn, ";

                if (targetController.IsFocusing)
                    e += "camera is focusing right now, ";

                if (targetController.IsZooming)
                    e += "camera is zooming right now, ";

                if (targetController.IsFollowing)
                    e += "camera is following right now, ";

                if (focusTransform == null)
                    e += "focusTransform is null, ";

                SendErrorLog(e);

                Stop();
            }
        }

        /// <summary>
        /// Passed as the completion callback; on success this is the only place the command ends.
        /// </summary>
        private void OnFocusedOnObject() {
            Stop();
        }
    }
}
