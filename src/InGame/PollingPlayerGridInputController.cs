/*
 * Polls mouse or touch input once per frame and turns it into press, drag, release, click and
 * hover calls. The calls go to PollingGridInputReceiver components hit by a raycast from the grid
 * camera. init must run first: it finds the camera controller and builds the safe screen rectangle
 * and the stationary threshold, and until then Update does nothing. Each frame Update reads raw
 * input, finishes the old touch when needed, starts a new one, updates hover and drops lifted
 * fingers. Only one touch drives the grid; other fingers sit in uselessTouches so they are
 * recognised and ignored until lifted.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;

using Input = UnityEngine.Input;
using Touch = UnityEngine.Touch;
using Assets.Scripts.inGame.InputController;
using Assets.scripts.inGame.boosts;

namespace InGame
{
public abstract class PollingPlayerGridInputController : PlayerGridInputController
    {
        /// <summary>
        /// Capacity of uselessTouches; fingers beyond it are not recorded.
        /// </summary>
        private const int MAX_TOUCHES = 10;
        private const int MOUSE_BUTTON = 0;

        protected InGameGridCameraController gridCameraController;
        /// <summary>
        /// The single touch that drives receivers. It is a struct field, so the Process methods
        /// update it in place.
        /// </summary>
        protected KnownTouch currentActiveTouch;
        /// <summary>
        /// Number of filled slots at the front of uselessTouches. DiscardFinishedUselessTouches
        /// keeps the filled slots packed there.
        /// </summary>
        protected int uselessTouchesCount;
        protected KnownTouch[] uselessTouches;
        /// <summary>
        /// Pixel rectangle inside which a new finger may become the active touch; built once in
        /// PollingInit.
        /// </summary>
        protected Rect safeZoneRect;
        protected float stationaryTresholdScreen;
        /// <summary>
        /// Receiver that got ReceiveMouseDown for the current touch. It keeps getting drag and
        /// release calls even after the touch moves off it.
        /// </summary>
        protected PollingGridInputReceiver lastClickReceiver;
        /// <summary>
        /// Receiver hovered last frame, compared each frame to decide on enter and exit calls.
        /// </summary>
        protected PollingGridInputReceiver lastOverReceiver;
        private bool isInited;

        /// <summary>
        /// Dead zones are in world units at the grid's depth. They are trimmed from each edge of
        /// the view when safeZoneRect is built.
        /// </summary>
        public float verticalDeadZone = 0.5f;
        public float horizontalDeadZone = 0.5f;
        /// <summary>
        /// A touch that moves less than stationaryTreshold world units (converted to pixels) counts
        /// as stationary. After stationaryTime seconds of unscaled time, such a touch is ended.
        /// </summary>
        public float stationaryTreshold = 0.1f;
        public float stationaryTime = 3f;

        /// <summary>
        /// Per-finger record. fingerId is the mouse button index for mouse input and -1 when unset.
        /// Every entry stored in uselessTouches has isActive false.
        /// </summary>
        public struct KnownTouch
        {
            public enum TouchState { began, active, ended }

            public bool isActive;
            public int fingerId;
            public Vector2 startScreenPosition;
            public Vector3 startWorldPosition;
            public float startTime;
            public TouchState currentState;
            public Vector2 currentScreenPosition;
            public Vector3 currentWorldPosition;
            public bool doStationaryCheck;
        }

        public override void init(InGameGrid grid, BoostSwitcher boostController)
        {
            base.init(grid, boostController);
            // Runs after the base init, since PollingInit reads grid.
            PollingInit();
        }

        void PollingInit()
        {
            gridCameraController = SceneComponentProvider.GetComponent(typeof(InGameGridCameraController)) as InGameGridCameraController;
            uselessTouches = new KnownTouch[MAX_TOUCHES];

            Camera mainCamera = UnityEngine.Camera.main;
            // Depth of the grid along z from the main camera. It is used as the viewport-to-world
            // distance so the view corners are found at the grid's depth.
            float dZ = grid.transform.position.z - mainCamera.transform.position.z;

            Vector3 dzZoneStartWorldPoint = mainCamera.ViewportToWorldPoint(new Vector3(0, 0, dZ));
            Vector3 dzZoneEndWorldPoint = mainCamera.ViewportToWorldPoint(new Vector3(1, 1, dZ));
            // Example: if the view is 10 by 6 world units at that depth and both dead zones are
            // 0.5, the safe area is the central 9 by 5 units, projected back into a pixel Rect.
            dzZoneStartWorldPoint.x += horizontalDeadZone;
            dzZoneStartWorldPoint.y += verticalDeadZone;
            dzZoneEndWorldPoint.x -= horizontalDeadZone;
            dzZoneEndWorldPoint.y -= verticalDeadZone;
            Vector2 dzZoneStartScreenPoint = mainCamera.WorldToScreenPoint(dzZoneStartWorldPoint);
            Vector2 dzZoneEndScreenPoint = mainCamera.WorldToScreenPoint(dzZoneEndWorldPoint);
            safeZoneRect = new Rect(dzZoneStartScreenPoint, (dzZoneEndScreenPoint - dzZoneStartScreenPoint));

            Vector2 zeroScreenPoint = mainCamera.WorldToScreenPoint(new Vector3(0, 0, dZ));
            Vector3 tresholdPointScreen = mainCamera.WorldToScreenPoint(new Vector3(stationaryTreshold, 0, dZ));
            // Pixel length of stationaryTreshold, measured as the on-screen x distance between two
            // world points stationaryTreshold apart. It is compared against how far a touch has
            // moved on screen.
            stationaryTresholdScreen = tresholdPointScreen.x - zeroScreenPoint.x;

            // Set last, so Update stays idle until every field above is ready.
            isInited = true;
        }

                
        private void Update()
        {
            if(!isInited)
                return;

            KnownTouch newCurrentActiveTouch;
            bool finishCurrentActiveTouch;

            // A present mouse takes priority, so touches are not read on a device that reports
            // both.
            if (Input.mousePresent)
                finishCurrentActiveTouch = ProcessMouse(out newCurrentActiveTouch);
            else if (Input.touchSupported)
                finishCurrentActiveTouch = ProcessTouches(out newCurrentActiveTouch);
            else
                finishCurrentActiveTouch = ProcessMouse(out newCurrentActiveTouch);

            // Raycasts at the existing touch's latest position before any new touch replaces it.
            // The release check therefore uses the receiver under the touch being ended.
            PollingGridInputReceiver currentReceiver = DoRaycast(currentActiveTouch.currentScreenPosition);
            // A true result from the Process step forces the old touch to finish. A new mouse
            // press, or a new finger in the safe zone, ends the previous touch this way.
            if (currentActiveTouch.isActive)
                CheckCurrentActiveTouch(ref finishCurrentActiveTouch, currentReceiver);

            if (newCurrentActiveTouch.isActive)
            {
                // The new touch replaces the old one only after the old one has been finished
                // above.
                currentActiveTouch = newCurrentActiveTouch;
                currentReceiver = DoRaycast(currentActiveTouch.currentScreenPosition);
                // lastClickReceiver is set even when it is null, so a press on empty space sends
                // no later drag or release calls.
                lastClickReceiver = currentReceiver;

                if (currentReceiver != null)
                {
                    currentReceiver.ReceiveMouseDown(currentActiveTouch);
                }
            }
                        
            // Hover uses the new touch's receiver if one started this frame. Otherwise it uses the
            // old touch's last position, even after that touch has finished.
            ApplyMouseOver(currentReceiver);
            DiscardFinishedUselessTouches();
        }
        

        /// <summary>
        /// Mouse path: a press this frame fills newCurrentActiveTouch and returns true, while
        /// holding or releasing only updates currentActiveTouch. Mouse touches never run the
        /// stationary check and ignore the safe zone.
        /// </summary>
        bool ProcessMouse(out KnownTouch newCurrentActiveTouch)
        {
            bool result = false;
            newCurrentActiveTouch.isActive = false;
            newCurrentActiveTouch.currentScreenPosition = newCurrentActiveTouch.startScreenPosition = Vector2.zero;
            newCurrentActiveTouch.currentWorldPosition = newCurrentActiveTouch.startWorldPosition = Vector2.zero;
            newCurrentActiveTouch.currentState = KnownTouch.TouchState.ended;
            newCurrentActiveTouch.fingerId = -1;
            newCurrentActiveTouch.startTime = Single.MinValue;
            newCurrentActiveTouch.doStationaryCheck = false;
            
            if (Input.GetMouseButtonDown(MOUSE_BUTTON))
            {
                result = true;
                newCurrentActiveTouch.isActive = true;
                newCurrentActiveTouch.currentScreenPosition = newCurrentActiveTouch.startScreenPosition = Input.mousePosition;
                newCurrentActiveTouch.currentWorldPosition = newCurrentActiveTouch.startWorldPosition = ScreenToWorldPos(newCurrentActiveTouch.startScreenPosition);
                newCurrentActiveTouch.currentState = KnownTouch.TouchState.began;
                newCurrentActiveTouch.fingerId = MOUSE_BUTTON;
                newCurrentActiveTouch.startTime = Time.unscaledTime;
                newCurrentActiveTouch.doStationaryCheck = false;
            }
            else if (Input.GetMouseButton(MOUSE_BUTTON))
            {
                currentActiveTouch.currentScreenPosition = Input.mousePosition;
                currentActiveTouch.currentWorldPosition = ScreenToWorldPos(currentActiveTouch.currentScreenPosition);
                currentActiveTouch.currentState = KnownTouch.TouchState.active;
            }
            else if (Input.GetMouseButtonUp(MOUSE_BUTTON))
            {
                currentActiveTouch.currentScreenPosition = Input.mousePosition;
                currentActiveTouch.currentWorldPosition = ScreenToWorldPos(currentActiveTouch.currentScreenPosition);
                currentActiveTouch.currentState = KnownTouch.TouchState.ended;
            }

            return result;
        }

        bool ProcessTouches(out KnownTouch newCurrentActiveTouch)
        {
            bool result = false;
            newCurrentActiveTouch.isActive = false;
            newCurrentActiveTouch.startScreenPosition = newCurrentActiveTouch.currentScreenPosition = Vector2.zero;
            newCurrentActiveTouch.currentWorldPosition = newCurrentActiveTouch.startWorldPosition = Vector3.zero;
            newCurrentActiveTouch.currentState = KnownTouch.TouchState.ended;
            newCurrentActiveTouch.fingerId = -1;
            newCurrentActiveTouch.startTime = Single.MinValue;
            newCurrentActiveTouch.doStationaryCheck = false;
            // Every known touch is first marked ended, and only fingers still listed in
            // Input.touches are set back to active. A finger that vanishes from the list therefore
            // ends even if no Ended phase is seen.
            currentActiveTouch.currentState = KnownTouch.TouchState.ended;

            for (int i = 0; i < uselessTouchesCount; i++)
                uselessTouches[i].currentState = KnownTouch.TouchState.ended;

            for (int i = 0, len = Input.touchCount; i < len; i++)
            {
                // Each finger is matched first against uselessTouches, then against the active
                // touch; anything else counts as new.
                Touch currentTouch = Input.GetTouch(i);
                bool processed = false;
                int fingerId = currentTouch.fingerId;

                for (int j = 0; j < uselessTouchesCount; j++)
                    if (uselessTouches[j].fingerId == fingerId)
                    {
                        uselessTouches[j].currentScreenPosition = currentTouch.position;
                        uselessTouches[j].currentWorldPosition = ScreenToWorldPos(uselessTouches[j].currentScreenPosition);
                        uselessTouches[j].currentState = (currentTouch.phase == TouchPhase.Canceled || currentTouch.phase == TouchPhase.Ended) ?
                            KnownTouch.TouchState.ended : KnownTouch.TouchState.active;
                        processed = true;
                        break;
                    }

                if (processed)
                    continue;

                if (currentActiveTouch.isActive && currentActiveTouch.fingerId == fingerId)
                {
                    currentActiveTouch.currentScreenPosition = currentTouch.position;
                    currentActiveTouch.currentWorldPosition = ScreenToWorldPos(currentActiveTouch.currentScreenPosition);
                    currentActiveTouch.currentState = (currentTouch.phase == TouchPhase.Canceled || currentTouch.phase == TouchPhase.Ended) ?
                        KnownTouch.TouchState.ended : KnownTouch.TouchState.active;

                    if (currentActiveTouch.doStationaryCheck)
                    {
                        Vector2 moveDelta = currentActiveTouch.currentScreenPosition - currentActiveTouch.startScreenPosition;

                        // Moving stationaryTresholdScreen pixels or more from the start clears the
                        // flag for good, so the stationary timeout no longer applies to this
                        // touch.
                        if (moveDelta.magnitude >= stationaryTresholdScreen)
                        {
                            currentActiveTouch.doStationaryCheck = false;
                        }
                    }
                }
                else
                {
                    // A finger unknown to both lists is treated as new whatever its phase. One
                    // left out for lack of room is therefore examined again on later frames.
                    if (currentTouch.phase == TouchPhase.Canceled || currentTouch.phase == TouchPhase.Ended)
                        continue;

                    // A new finger outside the safe zone is stored as useless and never drives the
                    // grid.
                    if (!safeZoneRect.Contains(currentTouch.position))
                    {
                        if (uselessTouchesCount >= MAX_TOUCHES)
                            continue;
                        uselessTouches[uselessTouchesCount].isActive = false;
                        uselessTouches[uselessTouchesCount].fingerId = fingerId;
                        uselessTouches[uselessTouchesCount].currentScreenPosition = uselessTouches[uselessTouchesCount].startScreenPosition = currentTouch.position;
                        uselessTouches[uselessTouchesCount].currentWorldPosition = uselessTouches[uselessTouchesCount].startWorldPosition = ScreenToWorldPos(currentTouch.position);
                        uselessTouches[uselessTouchesCount].startTime = Time.unscaledTime;
                        uselessTouches[uselessTouchesCount].currentState = KnownTouch.TouchState.began;
                        uselessTouches[uselessTouchesCount].doStationaryCheck = false;
                        uselessTouchesCount++;
                    }
                    else
                    {
                        // If a second new finger in the safe zone appears in the same frame, the
                        // earlier one is moved to uselessTouches and the later one wins. result is
                        // set only for the first.
                        if (newCurrentActiveTouch.isActive)
                        {
                            if (uselessTouchesCount < MAX_TOUCHES)
                            {
                                uselessTouches[uselessTouchesCount] = newCurrentActiveTouch;
                                uselessTouches[uselessTouchesCount].isActive = false;
                                uselessTouchesCount++;
                            }
                        }
                        else
                        {
                            result = true;
                        }

                        newCurrentActiveTouch.isActive = true;
                        newCurrentActiveTouch.fingerId = fingerId;
                        newCurrentActiveTouch.currentScreenPosition = newCurrentActiveTouch.startScreenPosition = currentTouch.position;
                        newCurrentActiveTouch.currentWorldPosition = newCurrentActiveTouch.startWorldPosition = ScreenToWorldPos(currentTouch.position);
                        newCurrentActiveTouch.startTime = Time.unscaledTime;
                        newCurrentActiveTouch.currentState = KnownTouch.TouchState.began;
                        // Only touch input starts with the stationary check enabled.
                        newCurrentActiveTouch.doStationaryCheck = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Ends the current touch if the Process step asked for it, if the stationary timeout
        /// passed, or if its state is ended; otherwise it sends a drag.
        /// </summary>
        void CheckCurrentActiveTouch(ref bool finishCurrentActiveTouch, PollingGridInputReceiver currentReceiver)
        {
            // Example: with stationaryTime 3, a touch that never moves stationaryTresholdScreen
            // pixels is finished 3 seconds after it began, even with the finger still down.
            if (currentActiveTouch.doStationaryCheck && Time.unscaledTime - currentActiveTouch.startTime >= stationaryTime)
            {
                finishCurrentActiveTouch = true;
            }

            if (currentActiveTouch.currentState == KnownTouch.TouchState.ended)
                finishCurrentActiveTouch = true;

            if (finishCurrentActiveTouch)
            {
                if (lastClickReceiver != null)
                {
                    lastClickReceiver.ReceiveMouseUp(currentActiveTouch);
                    // The click-style release goes only to a receiver that was both the one
                    // pressed and the one under the touch now.
                    if (lastClickReceiver == currentReceiver)
                        lastClickReceiver.ReceiveMouseUpAsButton(currentActiveTouch);
                }

                currentActiveTouch.isActive = false;
                // A touch finished while its finger is still down is parked in uselessTouches.
                // That finger is then ignored instead of being picked up as new on the next frame.
                if (currentActiveTouch.currentState != KnownTouch.TouchState.ended &&
                    uselessTouchesCount < MAX_TOUCHES)
                {
                    uselessTouches[uselessTouchesCount] = currentActiveTouch;
                    uselessTouchesCount++;
                }
            }
            else if (lastClickReceiver != null)
            {
                lastClickReceiver.ReceiveMouseDrag(currentActiveTouch);
            }
        }

        PollingGridInputReceiver DoRaycast(Vector2 screenPos)
        {
            RaycastHit cast;
            // The ray length is the grid camera's far clip distance minus its near clip distance,
            // and only layers the camera renders are hit.
            bool isHit = Physics.Raycast(gridCameraController.gridCamera.ScreenPointToRay(screenPos), out cast, gridCameraController.gridCamera.farClipPlane - gridCameraController.gridCamera.nearClipPlane, gridCameraController.gridCamera.cullingMask);
            // The receiver must be on the hit collider's own GameObject; otherwise the result is
            // null.
            PollingGridInputReceiver receiver = isHit ? cast.collider.GetComponent(typeof(PollingGridInputReceiver)) as PollingGridInputReceiver : null;
            return receiver;
        }

        void ApplyMouseOver(PollingGridInputReceiver currentReceiver)
        {
            // On a change of receiver, exit goes to the old one and enter to the new one. Over is
            // sent on each frame that the same non-null receiver stays under the touch.
            if (currentReceiver != lastOverReceiver)
            {
                if (lastOverReceiver != null)
                    lastOverReceiver.ReceiveMouseExit(currentActiveTouch);

                if (currentReceiver != null)
                    currentReceiver.ReceiveMouseEnter(currentActiveTouch);
            }
            else if(lastOverReceiver != null)
            {
                currentReceiver.ReceiveMouseOver(currentActiveTouch);
            }

            lastOverReceiver = currentReceiver;
        }

        private void DiscardFinishedUselessTouches()
        {
            // Walks backwards with swap-remove: the last filled entry is copied into the freed
            // slot. Entries above i have already been checked, so none is skipped. Order is not
            // kept.
            for (int i = uselessTouchesCount - 1; i >= 0; i--)
            {
                if (uselessTouches[i].currentState != KnownTouch.TouchState.ended)
                    continue;

                uselessTouchesCount--;
                uselessTouches[i] = uselessTouches[uselessTouchesCount];
            }
        }

        Vector3 ScreenToWorldPos(Vector2 screenPos)
        {
            Vector3 resPosition = screenPos;
            // Distance along z from the camera controller's object to the grid, used as the depth
            // for ScreenToWorldPoint so the result sits at the grid's depth.
            resPosition.z = grid.transform.position.z - gridCameraController.gameObject.transform.position.z; // position of grid plane in screen coordinates
            return gridCameraController.gridCamera.ScreenToWorldPoint(resPosition);
        }
    }
}
