/*
 * Waits until an iso position comes near the camera's view. Start converts iso coordinates from
 * parameters 0 and 1, and a length from parameter 2, to screen space. It stores them along with
 * the scene's CameraController. Update then compares the point against the view's corners each
 * frame and stops once both axes match.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using Assets.Modules.utils.singletone;
    using IsoTools;
    using UnityEngine;

    public class SequencerCommandWaitForVisibility : SequencerCommand
    {
        private CameraController cameraController;
        private Vector2 worldPos;
        private float distance;
        
        public SequencerCommandWaitForVisibility()
        {
        }

        public void Start()
        {
            // worldPos and distance are fixed here; later camera movement is what makes the check
            // in Update succeed.
            worldPos = IsoWorld.Instance.IsoToScreen(new Vector3(GetParameterAsFloat(0), GetParameterAsFloat(1)));
            distance = IsoWorld.Instance.IsoToScreenVector(new Vector3(GetParameterAsFloat(2), 0)).magnitude;
            cameraController = SceneComponentProvider.GetComponent(typeof (CameraController)) as CameraController;
            if (cameraController == null)
            {
                // Without a controller the command stops at once. The IsPlaying check in Update
                // then keeps the camera from being used.
                Stop();
            }
        }

        private void Update()
        {
            if (!IsPlaying)
            {
                return;
            }

            // Viewport corners (0,0) and (1,1) are projected at depth -z of the camera's position,
            // which for a camera at negative z is its distance to the z = 0 plane.
            var leftBottomWorldPos = cameraController.PlayerCamera.ViewportToWorldPoint(new Vector3(0, 0, -cameraController.transform.position.z));
            var rightTopWorldPos = cameraController.PlayerCamera.ViewportToWorldPoint(new Vector3(1, 1, -cameraController.transform.position.z));

            var xMatched = false;
            var yMatched = false;

            // An axis matches when the point is between the edges or within distance of either
            // edge. For example, with edges at x = 0 and x = 10 and distance 3, a point at x = 12
            // matches because |12 - 10| = 2.
            if ((Mathf.Abs(worldPos.x - leftBottomWorldPos.x) <= distance) || (Mathf.Abs(worldPos.x - rightTopWorldPos.x) <= distance) || ((worldPos.x >= leftBottomWorldPos.x) && (worldPos.x <= rightTopWorldPos.x)))
            {
                xMatched = true;
            }

            if ((Mathf.Abs(worldPos.y - leftBottomWorldPos.y) <= distance) || (Mathf.Abs(worldPos.y - rightTopWorldPos.y) <= distance) || ((worldPos.y >= leftBottomWorldPos.y) && (worldPos.y <= rightTopWorldPos.y)))
            {
                yMatched = true;
            }

            if (xMatched && yMatched)
            {
                Stop();
                return;
            }
        }
    }
}
