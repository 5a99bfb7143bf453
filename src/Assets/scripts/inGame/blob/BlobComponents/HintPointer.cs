/*
 * Abstract base for animated hint pointers. The public Show methods convert target positions
 * between main-camera and UI-camera space with GetPos. They then pass a subclass coroutine to
 * RunAnim, which stops the previously tracked one so a single loop drives the pointer; Hide stops
 * it and clears the animator's "show" bool. Awake caches both cameras and the starting depth that
 * GetPos relies on. All animator calls are skipped when no Animator is assigned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.inGame.blob.BlobComponents
{
    public abstract class HintPointer : MonoBehaviour
    {
        public Animator animator;

        public AnimationCurve moveCurve;

        /// <summary>
        /// The space the pointer itself lives in; GetPos converts a position only when its source
        /// space differs from this one.
        /// </summary>
        public bool isUi = false;

        [Header("Cameras")]
        public Camera cameraUI;

        [Header("Click anim")]
        public ClickAnimParams clickAnimParams;

        [Header("Click and click anim")]
        public ClickAndClickAnimParams clickAndClickAnimParams;

        [Header("Drag anim")]
        public DragAnimParams dragAnimParams;

        [Header("Play Animation")]
        public List<EventDelegate> animation;

        public bool IsShown { get; protected set; }

        private IEnumerator currentAnimCoroutine;

        private Camera mainCamera;

        private Camera uiCamera;

        /// <summary>
        /// Depth given to converted positions, so the pointer keeps its own z after crossing camera
        /// spaces.
        /// </summary>
        private float startZ;

        public void ShowDrag(Vector3 srcPos, Vector3 dstPos, bool isSrcUi, bool isDstUi)
        {
            RunAnim(RunDragAnim(GetPos(srcPos, isSrcUi), GetPos(dstPos, isDstUi)));
        }

        /// <summary>
        /// The isUi flags are not used here. The base cell-position coroutine yields once and ends
        /// unless a subclass overrides it.
        /// </summary>
        public void ShowDrag(CellPosition cellpos1, CellPosition cellpos2, bool isSrcUi, bool isDstUi)
        {
            RunAnim(RunDragAnim(cellpos1, cellpos2));
        }

        public void ShowClickAndClick(Vector3 srcPos, Vector3 dstPos, bool isSrcUi, bool isDstUi)
        {
            RunAnim(RunClickAndClickAnim(GetPos(srcPos, isSrcUi), GetPos(dstPos, isDstUi)));
        }

        public void ShowClickUI(Vector3 pos)
        {
            // Passes the pointer's own space, so GetPos returns pos unchanged.
            ShowClick(pos, isUi);
        }

        public void ShowClick(Vector3 pos, bool isUi)
        {
            RunAnim(RunClickAnim(GetPos(pos, isUi)));
        }

        public void ShowClicks(Vector3 srcPos, List<Vector3> dstPos, bool isSrcUi, bool isDstUi)
        {
            var newDstPos = new List<Vector3>();
            srcPos = GetPos(srcPos, isSrcUi);
            for (var i = 0; i < dstPos.Count; i++)
            {
                newDstPos.Add(GetPos(dstPos[i], isDstUi));
            }
            RunAnim(RunClicksAnim(srcPos, newDstPos));
        }

        /// <summary>
        /// Stops nothing when no coroutine is tracked; the "show" bool is cleared either way.
        /// </summary>
        public void Hide()
        {
            if (currentAnimCoroutine != null)
            {
                StopCoroutine(currentAnimCoroutine);
                currentAnimCoroutine = null;
            }

            IsShown = false;
            TrySetAnimatorBool("show", false);
        }

        protected abstract IEnumerator RunClickAnim(Vector3 pos);

        protected abstract IEnumerator RunDragAnim(Vector3 src, Vector3 dst);

        protected abstract IEnumerator RunClickAndClickAnim(Vector3 src, Vector3 dst);

        protected abstract IEnumerator RunClicksAnim(Vector3 src, List<Vector3> dst);

        protected virtual IEnumerator RunDragAnim(CellPosition srcCellPos, CellPosition dstCellPos)
        {
            yield return null;
        }

        protected virtual void Awake()
        {
            mainCamera = Camera.main;
            // Falls back to the serialized cameraUI when the NGUI camera has no cached Camera.
            uiCamera = UICamera.first.cachedCamera;
            if (uiCamera == null)
                uiCamera = cameraUI;

            startZ = transform.position.z;

            //playing all animatomated stuff
            EventDelegate.Execute(animation);
        }

        /// <summary>
        /// Stopping the old coroutine first keeps two loops from moving the same transform.
        /// LeanTween moves it already started keep running.
        /// </summary>
        protected void RunAnim(IEnumerator anim)
        {
            if (currentAnimCoroutine != null)
            {
                StopCoroutine(currentAnimCoroutine);
            }

            currentAnimCoroutine = anim;
            StartCoroutine(anim);

            IsShown = true;
        }

        protected void TrySetAnimatorBool(string key, bool value)
        {
            if (animator == null)
            {
                return;
            }

            animator.SetBool(key, value);
        }

        protected void TrySetAnimatorTrigger(string key)
        {
            if (animator == null)
            {
                return;
            }

            animator.SetTrigger(key);
        }

        /// <summary>
        /// Returns pos unchanged when either camera is missing or both spaces match. Otherwise a
        /// UI-space pos is projected to screen through the UI camera and back out through the main
        /// camera at startZ; a world pos goes the other way.
        /// </summary>
        protected Vector3 GetPos(Vector3 pos, bool isUi)
        {
            if (mainCamera == null || uiCamera == null)
            {
                return pos;
            }

            if (this.isUi == isUi)
            {
                return pos;
            }

            if (isUi)
            {
                return World2World(uiCamera, mainCamera, pos);
            }
            else
            {
                return World2World(mainCamera, uiCamera, pos);
            }
        }

        protected Vector3 World2World(Camera srcCam, Camera dstCam, Vector3 srcPos)
        {
            return Screen2World(dstCam, srcCam.WorldToScreenPoint(srcPos), startZ);
        }

        /// <summary>
        /// Orthographic cameras ignore screen depth, so the result's z is replaced with the given
        /// one. Perspective cameras use the ScreenToWorldPointForPerspectiveCamera extension with
        /// that z.
        /// </summary>
        protected Vector3 Screen2World(Camera cam, Vector3 screenPos, float z)
        {
            if (cam.orthographic)
            {
                var pos = cam.ScreenToWorldPoint(screenPos);
                pos = new Vector3(pos.x, pos.y, z);
                return pos;
            }
            else
            {
                return cam.ScreenToWorldPointForPerspectiveCamera(screenPos, z);
            }
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor; this fills
        /// animator from the same GameObject.
        /// </summary>
        protected virtual void Reset()
        {
            animator = GetComponent<Animator>();
        }

        /// <summary>
        /// Values are seconds, used as WaitForSeconds delays and LeanTween durations by the
        /// subclass coroutines.
        /// </summary>
        [System.Serializable]
        public struct ClickAndClickAnimParams
        {
            public float delayAfterShow;
            public float delayAfterClick1;
            public float moveTime;
            public float delayAfterMove;
            public float delayAfterClick2;
            public float delayAfterMoveBack;
        }

        [System.Serializable]
        public struct ClickAnimParams
        {
            public float delayAfterShow;
            public float delayAfterClickDown;
            public float delayAfterClick;
        }

        [System.Serializable]
        public struct DragAnimParams
        {
            public float delayAfterShow;
            public float delayAfterClickDown;
            public float moveTime;
            public float delayAfterMove;
            public float delayAfterClickUp;
            public float moveBackTime;
            public float delayAfterMoveBack;
        }
    }
}
