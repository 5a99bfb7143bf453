/*
 * Starts a smooth camera zoom to a percent or an absolute size and ends in the same frame without
 * waiting for the zoom to finish; a refused request is logged with the controller's busy states.
 */
using Assets.Modules.utils.singletone;

namespace PixelCrushers.DialogueSystem.SequencerCommands {

    /// <summary>
    /// Commands the camera to set zoom smoothly.
    ///
    /// Parameters:
    /// 0 - zoom value, a size or a percent ("50%").
    /// </summary>
    public class SequencerCommandSetPercentZoom : SequencerCommandCameraCommand {

        public SequencerCommandSetPercentZoom() {
        }

        private void Start()
        {
            float percentZoom, zoomSize;
            string zoomString = GetParameter(0, "50%");
            // On a bad string the percent becomes 50, so the percent branch is taken and "abc"
            // zooms to 50%.
            if (!TryGetZoomValue(zoomString, out percentZoom, out zoomSize))
            {
                SendErrorLog("Failed to parse zoom value: " + zoomString);
                percentZoom = 50;
            }

            var cameraController = SceneComponentProvider.GetComponent(typeof(CameraController)) as CameraController;
            if (cameraController == null)
            {
                Stop();
                return;
            }

            // Percent mode applies unless percent is NaN: "40%" calls TrySetPercentZoom(40), and
            // "8" calls TrySetZoom(8).
            bool isZoomStarted = !float.IsNaN(percentZoom)
                ? cameraController.TrySetPercentZoom(percentZoom)
                : cameraController.TrySetZoom(zoomSize);
            
            if (!isZoomStarted)
            {
                string e = "Failed to do SetPercentZoom, ";

                if (cameraController.IsFocusing)
                    e += "camera is focusing right now, ";

                if (cameraController.IsZooming)
                    e += "camera is zooming right now, ";

                SendErrorLog(e);
            }

            // Reached on success and failure alike.
            Stop();
        }
    }
}
