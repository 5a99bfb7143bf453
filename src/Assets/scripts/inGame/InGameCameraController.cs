/*
 * Moves the camera to grid positions shifted by a device-dependent offset, either at once or along
 * an eased path. positionOffset comes from InGameCameraManager and is refreshed on every
 * resolution change, after which the camera jumps to the current sector center. Smooth moves run
 * as coroutines guarded by isFocusing, so only one runs at a time; a refused request returns false
 * and its callback is never invoked. The camera's z stays unchanged in every move.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.inGame
{
    public class InGameCameraController : MonoBehaviour
    {
        /// <summary>
        /// Seconds for each leg of a smooth move; zero or less skips the interpolation loop and
        /// snaps straight to the target.
        /// </summary>
        public float focusDuration;

        /// <summary>
        /// Evaluated at normalized time 0..1 and used as the Lerp factor; Vector3.Lerp clamps it,
        /// so values outside 0..1 hold the end points.
        /// </summary>
        public AnimationCurve focusCurve;

        /// <summary>
        /// Stays true across every leg of a path and is cleared before the callback runs, so the
        /// callback can start a new focus.
        /// </summary>
        private bool isFocusing;
        /// <summary>
        /// Added to every target; stays zero if Start finds no camera manager.
        /// </summary>
        private Vector2 positionOffset;

        DeviceStatus deviceStatus;
        private InGameCameraManager cameraManager;

        public void FocusOn(Vector2 pos)
        {
            transform.position = new Vector3(pos.x + positionOffset.x, pos.y + positionOffset.y, transform.position.z);
        }

        public bool TryFocusOnSmooth(Vector2 dst, Action focusCallback)
        {
            if (isFocusing)
            {
                DebugConsole.Log("Camera is already focusing", onlyUnityConsole: false);
                return false;
            }

            StartCoroutine(FocusSmoothCoroutine(new Vector3(dst.x + positionOffset.x, dst.y + positionOffset.y, transform.position.z), focusCallback));
            return true;
        }

        /// <summary>
        /// Points are visited in order with one callback at the end; an empty list finishes on the
        /// first coroutine step and invokes the callback at once.
        /// </summary>
        public bool TryFocusOnSmooth(List<Vector2> dst, Action focusCallback)
        {
            if (isFocusing)
            {
                DebugConsole.Log("Camera is already focusing", onlyUnityConsole: false);
                return false;
            }

            var dst2 = new List<Vector3>();
            for (int i = 0; i < dst.Count; i++)
            {
                // z is read once here, at call time, not at each leg.
                dst2.Add(new Vector3(dst[i].x + positionOffset.x, dst[i].y + positionOffset.y, transform.position.z));
            }
            
            StartCoroutine(FocusSmoothCoroutine(dst2, focusCallback));
            return true;
        }

        private IEnumerator FocusSmoothCoroutine(Vector3 dst, Action focusCallback)
        {
            isFocusing = true;

            float currentDuration = 0;
            // The start is fixed so each frame interpolates from the same origin instead of
            // compounding from the last frame's position.
            var src = transform.position;
            while (currentDuration < focusDuration)
            {
                transform.position = Vector3.Lerp(src, dst, focusCurve.Evaluate(currentDuration / focusDuration));
                yield return null;
                currentDuration += Time.deltaTime;
            }

            transform.position = dst;

            isFocusing = false;
            focusCallback?.Invoke();
        }

        private IEnumerator FocusSmoothCoroutine(List<Vector3> dst, Action focusCallback)
        {
            isFocusing = true;

            for (int i = 0; i < dst.Count; i++)
            {
                float currentDuration = 0;
                // Each leg starts from where the previous one ended.
                var src = transform.position;
                var currentDst = dst[i];

                while (currentDuration < focusDuration)
                {
                    transform.position = Vector3.Lerp(src, currentDst, focusCurve.Evaluate(currentDuration / focusDuration));
                    yield return null;
                    currentDuration += Time.deltaTime;
                }

                transform.position = currentDst;
            }

            isFocusing = false;
            focusCallback?.Invoke();
        }

        void Start()
        {
            // Without a manager nothing is subscribed, and OnDestroy skips unsubscribing because
            // deviceStatus stays null.
            cameraManager = SceneComponentProvider.GetComponent(typeof(InGameCameraManager)) as InGameCameraManager;
            if (cameraManager == null)
                return;
            deviceStatus = DeviceStatus.Instance;
            deviceStatus.OnResolutionChange += ResolutionChanged;
            // Applied once now so the offset holds before any resolution change.
            ResolutionChanged(deviceStatus.Resolution);
        }

        void OnDestroy()
        {
            if (deviceStatus != null)
            {
                deviceStatus.OnResolutionChange -= ResolutionChanged;
            }
        }

        private void ResolutionChanged(Vector2 res)
        {
            positionOffset = cameraManager.BasePositionForCurrentDevice;
            var grid = SceneComponentProvider.GetComponent(typeof(Scripts.inGame.grid.InGameGrid)) as Scripts.inGame.grid.InGameGrid;
            if(grid != null && grid.currentSector != null)
                FocusOn(grid.currentSector.sectorCenter);
        }
    }
}
