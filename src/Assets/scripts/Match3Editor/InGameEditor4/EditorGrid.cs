/*
 * Builds and owns the editor's grid of cell layouts. Init clears any previous cells and their
 * handlers, then creates one cell per column and row under an NGUI UIGrid and subscribes to its
 * touch and hover callbacks. Layout is finished one frame later by a coroutine, after which
 * IsCreated becomes true and GridCreated fires. Touches are forwarded as OnTouch only when the
 * touched cell changes, and hovers are passed straight through.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4 {
    public class EditorGrid : MonoBehaviour {
        [SerializeField]
        public CellPositionLayout cellPositionLayoutPrefab;
        public UIGrid uiGrid;
        public UIScrollView scrollView;

        CellPositionLayout[,] cellPositionLayouts;

        CellPositionLayout lastActiveCellPositionLayout;

        public event Action<EditorGrid> GridCreated = delegate {};
        public event Action<CellPositionLayout> OnTouch = delegate {};
        public event Action<CellPositionLayout> HoveredOver = delegate {};
        public event Action<CellPositionLayout> HoveredOut = delegate {};

        /// <summary>
        /// Out-of-range coordinates return null instead of throwing, so callers can probe
        /// neighbours freely.
        /// </summary>
        public CellPositionLayout this[int c, int r] {
            get {
                if (0 <= c && c < cellPositionLayouts.GetLength(0) && 0 <= r && r < cellPositionLayouts.GetLength(1)) {
                    return cellPositionLayouts[c, r];
                }
                return null;
            }
        }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public bool IsCreated { get; private set; }


        public void Init(int w, int h) {
            IsCreated = false;

            // Handlers are removed before destroying old cells so a destroyed cell cannot call
            // back into this grid.
            if (cellPositionLayouts != null) {
                var wOld = cellPositionLayouts.GetLength(0);
                var hOld = cellPositionLayouts.GetLength(1);
                for(var i = 0; i < wOld; i++) {
                    for(var j = 0; j < hOld; j++) {
                        var cellPosL = cellPositionLayouts[i, j];
                        if (cellPosL != null) {
                            cellPosL.OnTouchDown -= OnTouchDown;
                            cellPosL.OnTouchUp -= OnTouchUp;
                            cellPosL.HoveredOver -= OnHoveredOver;
                            cellPosL.HoveredOut -= OnHoveredOut;
                            Destroy(cellPosL.gameObject);
                        }
                    }
                }
            }

            lastActiveCellPositionLayout = null;

            Width = w;
            Height = h;
            
            uiGrid.maxPerLine = Width;
            cellPositionLayouts = new CellPositionLayout[w, h];
            // UIGrid fills rows left to right from the top, so rows are created from h - 1 down to
            // 0; for w = 2, h = 2 the order is (0,1), (1,1), (0,0), (1,0), putting row 0 at the
            // bottom.
            for (var r = h - 1; r >= 0; r--) {
                for (var c = 0; c < w; c++) {
                    var child = NGUITools.AddChild(uiGrid.gameObject, cellPositionLayoutPrefab.gameObject)
                        .GetComponent<CellPositionLayout>();
                    child.Init(c, r);
                    child.OnTouchDown += OnTouchDown;
                    child.OnTouchUp += OnTouchUp;
                    child.HoveredOver += OnHoveredOver;
                    child.HoveredOut += OnHoveredOut;
                    cellPositionLayouts[c, r] = child;
                }
            }
            
            StartCoroutine(RepositionGrid());
        }


        /// <summary>
        /// Reads UIProgressBar.current, so it only works when invoked from a progress bar's change
        /// callback.
        /// </summary>
        public void OnZoomValueChanged() {
            uiGrid.transform.localScale = new Vector3(UIProgressBar.current.value, UIProgressBar.current.value, 1f);
            scrollView.UpdatePosition();
        }


        /// <summary>
        /// Waits one frame so the freshly added children are in place before the grid is
        /// repositioned and GridCreated is raised.
        /// </summary>
        IEnumerator RepositionGrid() {
            yield return null;
            uiGrid.Reposition();
            scrollView.UpdatePosition();
            OnGridCreated();
        }

        void OnGridCreated() {
            IsCreated = true;
            GridCreated(this);
        }


        /// <summary>
        /// OnTouch fires once per newly touched cell; dragging back onto the current cell adds
        /// nothing, while releasing clears the record so the same cell can fire again.
        /// </summary>
        void OnTouchDown(CellPositionLayout sender) {
            if (lastActiveCellPositionLayout != sender) {
                lastActiveCellPositionLayout = sender;
                OnTouch(sender);
            }
        }

        void OnTouchUp(CellPositionLayout sender) {
            if (lastActiveCellPositionLayout == sender) {
                lastActiveCellPositionLayout = null;
            }
        }

        void OnHoveredOver(CellPositionLayout sender) {
            HoveredOver(sender);
        }

        void OnHoveredOut(CellPositionLayout sender) {
            HoveredOut(sender);
        }
    }
}
