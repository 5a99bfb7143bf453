/*
 * Zooms the camera smoothly, optionally focusing a target, and ends when the zoom completes.
 * Parameter 0 is a zoom string, "50%" by default. Parameters 1 and 2 name the target and its type.
 * Parameters 3 and 4 give a pivot offset, and parameter 5 a time that defaults to -1. If the
 * camera refuses the zoom, the command logs why and ends at once.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using Assets.Modules.utils.singletone;
    using Assets.Scripts.Lobby;
    using UnityEngine;

    public class SequencerCommandSetZoomSmooth : SequencerCommandCameraCommand
    {
        public SequencerCommandSetZoomSmooth()
        {
        }

        private void Start()
        {
            var zoomString = GetParameter(0, "50%");
            float relValue;
            float absValue;
            // A string that does not parse falls back to a relative zoom of 50 instead of
            // aborting.
            if (!TryGetZoomValue(zoomString, out relValue, out absValue))
            {
                SendErrorLog("Failed to parse zoom value: " + zoomString);
                relValue = 50f;
            }
            var targetName = GetParameter(1);
            var targetType = GetParameter(2, ISO_OBJECT_TYPE);
            var focusTransform = GetTargetTransform(targetName, targetType);
            var pivotOffsetX = GetParameterAsFloat(3, 0f);
            var pivotOffsetY = GetParameterAsFloat(4, 0f);
            var time = GetParameterAsFloat(5, -1f);

            // With no camera controller the command ends without an error message.
            var controller = CameraController;
            if (controller == null)
            {
                Stop();
                return;
            }
            // A NaN relValue selects the absolute value with the relative flag false. Any other
            // relValue, including the 50 fallback, is used as a relative zoom.
            var success = !float.IsNaN(relValue)
                ? controller.TrySetZoomSmooth(relValue, true, focusTransform, new Vector3(pivotOffsetX, pivotOffsetY),
                    OnZoomCompleted, time)
                : controller.TrySetZoomSmooth(absValue, false, focusTransform, new Vector3(pivotOffsetX, pivotOffsetY),
                    OnZoomCompleted, time);

            // On success nothing stops here; OnZoomCompleted ends the command later.
            if (!success)
            {
                var message = "Failed to do SetZoomSmooth, ";
                if (controller.IsFocusing)
                {
                    message += "camera is focusing right now, ";
                }
                if (controller.IsZooming)
                {
                    message += "camera is zooming right now, ";
                }
                SendErrorLog(message);
                Stop();
            }
        }

        private void OnZoomCompleted()
        {
            this.Stop();
        }
    }
}
