/*
 * Debug tool that reads two NGUI text inputs and writes them as the zoom and scroll-speed
 * multipliers on the scene's CameraController, which is looked up again on every access.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    public class CameraControllerDebugController : BaseDebugTool
    {
        private CameraController cameraController
        {
            get
            {
                return (CameraController) SceneComponentProvider.GetComponent(typeof(CameraController));
            }
        }

        [SerializeField]
        private UIInput zoom;
        [SerializeField]
        private UIInput scroll;
        
        protected override void ToolAction()
        {
        }

        public void SetZoom()
        {
            float res;
            // TryParse leaves res at 0 when the text does not parse, so an empty or invalid entry
            // sets the multiplier to 0; the same holds for SetScroll.
            float.TryParse(zoom.value, out res);
            cameraController.cameraZoomMult = res;
        }

        public void SetScroll()
        {
            float res;
            float.TryParse(scroll.value, out res);
            cameraController.cameraSpeedMult = res;
        }
    }
}
