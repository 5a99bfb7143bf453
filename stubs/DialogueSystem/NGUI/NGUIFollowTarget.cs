// Stand-in for the Dialogue System: NGUIFollowTarget, keeps an NGUI widget over a world object
// (e.g. a bark blob over a building).
using UnityEngine;

namespace PixelCrushers.DialogueSystem.NGUI
{
    public class NGUIFollowTarget : MonoBehaviour
    {
        public Transform target;

        private void LateUpdate()
        {
            if (target == null) return;
            var targetCamera = NGUITools.FindCameraForLayer(target.gameObject.layer);
            var uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
            if (targetCamera == null || uiCamera == null) return;
            var viewportPosition = targetCamera.WorldToViewportPoint(target.position);
            var position = uiCamera.ViewportToWorldPoint(viewportPosition);
            position.z = transform.position.z;
            transform.position = position;
        }
    }
}
