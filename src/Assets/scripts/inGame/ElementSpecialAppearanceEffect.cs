/*
 * Base for effects that show a target object travelling between two points and report to callers
 * through a callback. MakeAppearance shows the target object, stores the callback and hands the
 * points to the subclass's DoAppearance. The subclass later calls OnReadyToSet, which runs the
 * stored callback once and clears it, and then OnAppearanceCompleted, which hides the object
 * again. While the target object is visible, a new request is not played: its callback runs at
 * once.
 */
using Assets.Modules.utils.singletone;
using System;
using UnityEngine;

namespace Assets.Scripts.inGame {
    public abstract class ElementSpecialAppearanceEffect : MonoBehaviour {
        public Animator animator;
        public GameObject targetObject;
        public GameObject fromObject;

        /// <summary>
        /// Holds the pending callback for one appearance at a time. OnReadyToSet clears it after
        /// invoking it.
        /// </summary>
        private Action ReadyToSetCallback;

        protected abstract void DoAppearance(Vector3 from, Vector3 to);

        public void MakeAppearance(Vector3 from, Vector3 to, Action callback) {
            // An active target object means an appearance is already in progress. The request logs
            // a warning and completes at once instead of overwriting the stored callback.
            if (targetObject.activeSelf) {
                DebugConsole.Log("implement multiple ElementSpecialAppearanceEffect", LogType.Warning, true);
                callback.Invoke();
                return;
            }
            ReadyToSetCallback = callback;
            targetObject.SetActive(true);
            DoAppearance(from, to);
            if (animator != null) {
                animator.SetTrigger("TODO");
            }
        }

        /// <summary>
        /// The start and end objects may be drawn by different cameras. Each position is projected
        /// to the screen by the camera of its own layer, then brought back into world space by the
        /// camera of the effect's layer.
        /// </summary>
        public void MakeAppearance(GameObject toObject, Action callback) {
            Camera cam = NGUITools.FindCameraForLayer(targetObject.layer);
            Camera from_cam = NGUITools.FindCameraForLayer(fromObject.layer);
            Camera to_cam = NGUITools.FindCameraForLayer(toObject.layer);

            var screen_pos_from = from_cam.WorldToScreenPoint(new Vector2(fromObject.transform.position.x, fromObject.transform.position.y));
            // The depth passed to ScreenToWorldPoint is the object's z distance from the effect
            // camera, which places the point back at that object's depth.
            var from = cam.ScreenToWorldPoint(new Vector3(screen_pos_from.x, screen_pos_from.y, fromObject.transform.position.z - cam.transform.position.z));

            var screen_pos_to = to_cam.WorldToScreenPoint(new Vector2(toObject.transform.position.x, toObject.transform.position.y));
            var to = cam.ScreenToWorldPoint(new Vector3(screen_pos_to.x, screen_pos_to.y, toObject.transform.position.z - cam.transform.position.z));

            // Both points are flattened to z = 0 before DoAppearance receives them.
            from.z = 0;
            to.z = 0;

            MakeAppearance(from, to, callback);
        }

        /// <summary>
        /// Subclasses must call this only after MakeAppearance has stored a callback.
        /// </summary>
        protected void OnReadyToSet() {
            ReadyToSetCallback.Invoke();
            ReadyToSetCallback = null;
            if (animator != null) {
                animator.SetTrigger("TODO");
            }
        }

        protected void OnAppearanceCompleted() {
            targetObject.SetActive(false);
        }

        /// <summary>
        /// The effect starts hidden. When no source object is assigned, it starts from the scene's
        /// CatsCircleProgress component.
        /// </summary>
        void Awake() {
            targetObject.SetActive(false);
            if (fromObject == null) {
                fromObject = ((CatsCircleProgress)SceneComponentProvider.GetComponent(typeof(CatsCircleProgress))).gameObject;
            }
        }
    }
}
