/*
 * Moves the camera to a named field object as a one-shot lobby scenario step. It is ready while
 * the lobby-to-lobby passer holds a non-empty focus target. Executing consumes that name, finds
 * the camera controller and the field object, and starts a smooth focus on the object's focus
 * transform.
 */
using PixelCrushers.DialogueSystem;
using Assets.Modules.utils.singletone;
using Lobby;

namespace Assets.Scripts.Lobby
{
    public class FocusOnObjectScenarioItem : AbstractScenarioItem
    {
        public override bool CheckCondition()
        {
            return !string.IsNullOrEmpty(DialogueManager.QuestSceneManager.LobbyToLobbyPasser.focusTarget);
        }


        public override void Execute()
        {
            var targetName = DialogueManager.QuestSceneManager.LobbyToLobbyPasser.focusTarget;
            // Clearing the target first makes the step fire once, and a missing camera or object
            // simply drops the request.
            DialogueManager.QuestSceneManager.LobbyToLobbyPasser.focusTarget = null;

            CameraController cameraController = SceneComponentProvider.GetComponent(typeof(CameraController)) as CameraController;
            if (cameraController != null)
            {
                var object2Focus = IsoFieldController.Instance.GetIsoFieldObjectByName(targetName);
               
				if (object2Focus != null)
                {
                    cameraController.TryFocusOnObjectSmooth(object2Focus.FocusTransform, delegate
                    {
						var staticOject = object2Focus as AbstractIsoStaticObject;
						if (staticOject != null && staticOject.IsBulding)
						{
						}
                    }, UnityEngine.Vector3.zero);
                }
            }
        }
    }
}
