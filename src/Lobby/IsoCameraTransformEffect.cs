/*
 * Copies this object's world rotation onto the scene camera controller every frame while
 * applyEffectOnUpdate is set. The controller is looked up again on each enable.
 */
using UnityEngine;
using Assets.Modules.utils.singletone;

namespace Lobby
{
    public class IsoCameraTransformEffect : MonoBehaviour
    {
        public bool applyEffectOnUpdate;

        private CameraController cameraController;

        void OnEnable()
        {
            cameraController = SceneComponentProvider.GetComponent(typeof(CameraController)) as CameraController;
        }

        void Update()
        {
            if (!applyEffectOnUpdate || cameraController == null)
                return;

            cameraController.transform.rotation = transform.rotation;
        }
    }
}
