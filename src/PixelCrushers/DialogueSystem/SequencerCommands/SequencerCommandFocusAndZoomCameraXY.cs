/*
 * Smoothly focuses and zooms the camera on an iso-world coordinate instead of an object. It ends
 * when the controller's completion callback fires, or at once if the request is refused. Zoom
 * parsing and the choice between percent and size follow the same rule as the object variant.
 * Parameter 4 is passed to the controller as a non-cancellable flag.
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
    /// 1 - point coordinate X;
    /// 2 - point coordinate Y;
    /// 3 - extra time delay in seconds after focus or -1 for infinity.
    /// 4 - not stop focusing on touch.
    /// </summary>
    public class SequencerCommandFocusAndZoomCameraXY : SequencerCommandCameraCommand {

        public SequencerCommandFocusAndZoomCameraXY() {
        }

        public void Start() {

            var targetController = CameraController;
            if (targetController == null) {
                SendErrorLog("Failed to do FocusAndZoomCameraOn, camera controller is not available");
                Stop();
                return;
            }

            float zoomPercent;
            float zoomSize;
            var zoomString = GetParameter(0, "50%");
            if (!TryGetZoomValue(zoomString, out zoomPercent, out zoomSize)) {
                SendErrorLog("Failed to parse zoom value: " + zoomString);
                zoomPercent = 50;
            }

            // These are iso-world coordinates, not screen offsets; they are converted below.
            float pointXScreen = GetParameterAsFloat(1);
            float pointYScreen = GetParameterAsFloat(2);

            float timeDelay = GetParameterAsFloat(3, -1);

            bool isNotCancellable = GetParameterAsBool(4, false);

            // The iso point is projected with IsoToScreen, and that result is the position handed
            // to the controller.
            var worldPosition = IsoWorld.Instance.IsoToScreen(new Vector2(pointXScreen, pointYScreen));

            // Size mode is used when percent is NaN, so "150" gives size 150 with false. Otherwise
            // percent mode is used with true, including the fallback of 50 after a parse failure.
            bool result = float.IsNaN(zoomPercent)
                ? targetController.TryFocusAndZoomSmooth(worldPosition, zoomSize, false, OnFocusedOnObject, timeDelay, isNotCancellable)
                : targetController.TryFocusAndZoomSmooth(worldPosition, zoomPercent, true, OnFocusedOnObject, timeDelay, isNotCancellable);

            // There is no target-null check here because a coordinate is always supplied.
            if (!result) {
                string e = "Failed to do FocusAndZoomCameraOn, ";

                if (targetController.IsFocusing)
                    e += "camera is focusing right now, ";

                if (targetController.IsZooming)
                    e += "camera is zooming right now, ";

                if (targetController.IsFollowing)
                    e += "camera is following right now, ";

                SendErrorLog(e);

                Stop();
            }
        }

        private void OnFocusedOnObject() {
            Stop();
        }
    }
}
