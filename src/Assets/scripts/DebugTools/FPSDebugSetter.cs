/*
 * Parses a frame rate from a UI input and writes it into the scene's FpsController, then sends
 * that controller an OnValidate message. Unparsable text or a missing controller leaves everything
 * unchanged.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers;
using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    public class FPSDebugSetter : MonoBehaviour
    {
        public void SetFPS(UIInput input)
        {
            // TryParse always overwrites this 30, and on failure nothing is set.
            int fps = 30;

            if (int.TryParse(input.value, out fps))
            {
                SetFPS(fps);
            }
        }

        public static void SetFPS(int fps)
        {
            var controller = SceneComponentProvider.GetComponent(typeof (FpsController)) as FpsController;

            if(controller == null)
                return;

            controller.ApplicationFrameRate = fps;
            controller.SendMessage("OnValidate");
        }
    }
}
