/*
 * Limits a grid camera's drawing to the screen region of the current grid sector by projecting the
 * sector's corners to viewport coordinates and setting the camera rect and size, orthographic size
 * or field of view, to match. The reference full-screen size and the position offset come from
 * InGameCameraManager and are refreshed on each resolution change. ExpandVisibility switches to a
 * full-screen rect at the reference size and ShrinkVisibility returns to the sector view; while
 * expanded, resolution changes only refresh the cached values. ChangeViewPortSmooth blends rect
 * and size over a duration along a curve.
 */
using System.Collections;

using Assets.Modules.utils.DeviceStatus;
using Assets.Scripts.inGame.grid;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace InGame
{
    [RequireComponent(typeof(Camera))]
    public class InGameGridCameraController : MonoBehaviour
    {
        /// <summary>
        /// Reference full-screen size: the main camera's orthographic size or the manager's device
        /// field of view.
        /// </summary>
        private float cameraSize;
        /// <summary>
        /// Base camera position; when shrunk the camera's local position is its negation.
        /// </summary>
        private Vector2 positionOffset;

        DeviceStatus deviceStatus;

        public Camera gridCamera;

        InGameCameraManager inGameCameraManager;

        /// <summary>
        /// Makes ResolutionChanged skip the rect and position update.
        /// </summary>
        bool isExpanded;

        /// <summary>
        /// Looked up on every access.
        /// </summary>
        private InGameGrid Grid
        {
            get
            {
                return SceneComponentProvider.GetComponent(typeof(InGameGrid)) as InGameGrid;
            }
        }

        public void ChangeViewPort(Rect sectorRect)
        {
            float gridCameraSize;
            // The size out value is written to orthographicSize or fieldOfView to match the
            // projection.
            var newViewPortRect = GetViewPortRectForSector(sectorRect, out gridCameraSize);

            gridCamera.rect = newViewPortRect;
            if (gridCamera.orthographic)
            {
                gridCamera.orthographicSize = gridCameraSize;
            }
            else
            {
                gridCamera.fieldOfView = gridCameraSize;
            }
        }

        public void ChangeViewPortSmooth(Rect sectorRect, float duration, AnimationCurve curve)
        {
            // Each call starts a new coroutine; earlier ones are not stopped.
            StartCoroutine(ViewPortChangeSmoothCoroutine(sectorRect, duration, curve));
        }

        public void ExpandVisibility()
        {
            isExpanded = true;
            gridCamera.rect = new Rect(0, 0, 1, 1);
            if (gridCamera.orthographic)
            {
                gridCamera.orthographicSize = cameraSize;
            }
            else
            {
                gridCamera.fieldOfView = cameraSize;
            }

            // Centers the camera on its parent.
            transform.localPosition = Vector3.zero;
        }

        public void ShrinkVisibility()
        {
            isExpanded = false;
            transform.localPosition = new Vector3(-positionOffset.x, -positionOffset.y);
            // Needs Grid.currentSector to be set.
            ChangeViewPort(Grid.currentSector.sectorRect);
        }

        private IEnumerator ViewPortChangeSmoothCoroutine(Rect sectorRect, float duration, AnimationCurve curve)
        {
            // Start values are captured once so each frame blends between fixed ends.
            var fromSize = gridCamera.orthographic ? gridCamera.orthographicSize : gridCamera.fieldOfView;
            float toSize;
            var toViewPortRect = GetViewPortRectForSector(sectorRect, out toSize);
            var fromViewPortRect = gridCamera.rect;

            float currentDuration = 0;

            while (currentDuration < duration)
            {
                // Mathf.Lerp clamps t, so curve values outside 0..1 hold the end values for both
                // rect and size.
                var t = curve.Evaluate(currentDuration / duration);
                gridCamera.rect = LerpRect(fromViewPortRect, toViewPortRect, t);
                if (gridCamera.orthographic)
                {
                    gridCamera.orthographicSize = Mathf.Lerp(fromSize, toSize, t);
                }
                else
                {
                    gridCamera.fieldOfView = Mathf.Lerp(fromSize, toSize, t);
                }
                yield return null;
                currentDuration += Time.deltaTime;
            }

            // Final snap covers the last partial frame.
            gridCamera.rect = toViewPortRect;
            if (gridCamera.orthographic)
            {
                gridCamera.orthographicSize = toSize;
            }
            else
            {
                gridCamera.fieldOfView = toSize;
            }
        }

        private Rect LerpRect(Rect a, Rect b, float t)
        {
            return new Rect(Mathf.Lerp(a.xMin, b.xMin, t), Mathf.Lerp(a.yMin, b.yMin, t), Mathf.Lerp(a.width, b.width, t), Mathf.Lerp(a.height, b.height, t));
        }

        /// <summary>
        /// Temporarily sets the camera to full screen at the reference size so WorldToViewportPoint
        /// measures against the whole view, then restores the previous rect and size before
        /// returning.
        /// </summary>
        private Rect GetViewPortRectForSector(Rect sectorRect, out float newCameraSize)
        {
            var oldViewPort = gridCamera.rect;
            var cameraSize = gridCamera.orthographic ? gridCamera.orthographicSize : gridCamera.fieldOfView;

            gridCamera.rect = new Rect(0, 0, 1, 1);
            if (gridCamera.orthographic)
            {
                gridCamera.orthographicSize = this.cameraSize;
            }
            else
            {
                gridCamera.fieldOfView = this.cameraSize;
            }

            // Sector corners are shifted by this vector before projection: a sector with min (4,4)
            // and size (2,2) has center (5,5); offset (1,0) and camera at (2,0) give (4,5), so
            // corners project from (0,-1) and (2,1).
            var center = sectorRect.center + positionOffset - new Vector2(transform.position.x, transform.position.y);
            var sectorBottomLeftViewPort = gridCamera.WorldToViewportPoint(sectorRect.min - center);
            var sectorTopRightViewPort = gridCamera.WorldToViewportPoint(sectorRect.max - center);
            gridCamera.rect = oldViewPort;
            if (gridCamera.orthographic)
            {
                gridCamera.orthographicSize = cameraSize;
            }
            else
            {
                gridCamera.fieldOfView = cameraSize;
            }

            // Spans bottom-left to top-right in viewport units; the z of each point is dropped.
            var myRect = new Rect(sectorBottomLeftViewPort, sectorTopRightViewPort - sectorBottomLeftViewPort);
            // A sector filling the full height keeps the reference size; otherwise orthographic
            // scales by height, e.g. size 5 at height 0.6 gives 3, and perspective uses
            // 2*atan(half height / camera distance), e.g. height 4 at z -10 gives about 22.6
            // degrees.
            if (myRect.height >= 1f)
                newCameraSize = this.cameraSize;
            else
            {
                if (gridCamera.orthographic)
                {
                    newCameraSize = this.cameraSize * (myRect.height < 1f ? myRect.height : 1f);
                }
                else
                {
                    newCameraSize = 2 * Mathf.Atan((sectorRect.height * 0.5f) / -transform.position.z) * Mathf.Rad2Deg;
                }
            }

            return myRect;
        }

        private void Reset()
        {
            // Picks the first Camera in children, inactive ones included.
            gridCamera = GetComponentInChildren<Camera>(true);
        }

        private void Start()
        {
            inGameCameraManager = SceneComponentProvider.GetComponent(typeof(InGameCameraManager)) as InGameCameraManager;
            // On a projection mismatch nothing is subscribed, cameraSize stays 0 and
            // ResolutionChanged never runs.
            if (gridCamera.orthographic != inGameCameraManager.mainCamera.orthographic)
            {
                DebugConsole.Log("GridCamera and MainCamera should have the same type (orthogonal or perspective", onlyUnityConsole: false);
                return;
            }
            deviceStatus = DeviceStatus.Instance;
            deviceStatus.OnResolutionChange += ResolutionChanged;
            // Applied once now so the viewport matches before any change.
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
            cameraSize = gridCamera.orthographic ? inGameCameraManager.mainCamera.orthographicSize : inGameCameraManager.FieldOfViewForCurrentDevice;
            positionOffset = inGameCameraManager.BasePositionForCurrentDevice;
            // Cached values are refreshed first, so a later ShrinkVisibility uses the current
            // offset and size.
            if (isExpanded == true)
            {
                return;
            }

            transform.localPosition = new Vector3(-positionOffset.x, -positionOffset.y);
            var grid = SceneComponentProvider.GetComponent(typeof(InGameGrid)) as InGameGrid;
            // Without a current sector only the position is updated.
            if (grid.currentSector != null)
                ChangeViewPort(grid.currentSector.sectorRect);
        }
    }
}
