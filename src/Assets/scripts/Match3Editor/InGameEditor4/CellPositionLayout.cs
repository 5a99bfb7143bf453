/*
 * One cell of the editor grid at a fixed column and row. It raises touch and hover callbacks from
 * NGUI triggers, holds the element layouts placed on the cell, and keeps a sorted list of sector
 * IDs drawn as equal-width colored stripes. Init must run before any sector method, because
 * SectorIDs is created there. Every sector change goes through IsValidSectorID and ends in
 * UpdateSectorColors, which rebuilds the stripes. GravityDir is read from the models of the placed
 * element layouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Toast = Assets.modules.Toast;

namespace Assets.scripts.Match3Editor.InGameEditor4 {
    public class CellPositionLayout : MonoBehaviour {
        public UILabel label;
        public UIWidget widget;
        public UIWidget stripe;
        public UIGrid stripesContainer;

        public Action<CellPositionLayout> OnTouchDown;
        public Action<CellPositionLayout> OnTouchUp;

        public Action<CellPositionLayout> HoveredOver;
        public Action<CellPositionLayout> HoveredOut;

        bool isActive;
        bool isHovered;

        public int Column { get; private set; }
        public int Row { get; private set; }

        private List<ElementLayout> elementLayouts = new List<ElementLayout>();

        /// <summary>
        /// Returns a copy, so a caller can loop over it while calling RemoveElementLayout without
        /// changing the collection being iterated.
        /// </summary>
        public IEnumerable<ElementLayout> ElementLayouts {
            get {
                return new List<ElementLayout>(elementLayouts);
            }
        }

        /// <summary>
        /// The first layout whose model is a GravityCellModel decides the direction; a cell with
        /// none reports Down.
        /// </summary>
        public CellPosition.GravityDir GravityDir {
            get {
                foreach (var layout in elementLayouts) {
                    var model = layout.GetModel();
                    if (model is GravityCellModel) {
                        return (model as GravityCellModel).gravitydir;
                    }
                }
                return CellPosition.GravityDir.Down;
            }
        }

        public List<int> SectorIDs { get; private set; }


        /// <summary>
        /// Press and drag-over both count as activation, release and drag-out both as deactivation,
        /// so dragging across cells touches each one in turn.
        /// </summary>
        void Awake() {
            var gameObjectTrigger = GetComponent<UIEventTrigger>();
            if (gameObjectTrigger == null) {
                gameObjectTrigger = this.gameObject.AddComponent<UIEventTrigger>();
            }

            gameObjectTrigger.onPress    .Add(new EventDelegate(OnActive));
            gameObjectTrigger.onDragOver .Add(new EventDelegate(OnActive));
            gameObjectTrigger.onRelease  .Add(new EventDelegate(OnDeactive));
            gameObjectTrigger.onDragOut  .Add(new EventDelegate(OnDeactive));
            gameObjectTrigger.onHoverOver.Add(new EventDelegate(OnHoverOver));
            gameObjectTrigger.onHoverOut .Add(new EventDelegate(OnHoverOut));
        }


        /// <summary>
        /// Creates an empty SectorIDs list, so calling Init again also drops all sector
        /// memberships.
        /// </summary>
        public void Init(int c, int r) {
            Column = c;
            Row = r;

            SectorIDs = new List<int>();
            if (label != null) {
                label.text = c + "; " + r;
            }
        }


        /// <summary>
        /// Reparents the layout and resets its local position and scale so it sits exactly on the
        /// cell.
        /// </summary>
        public void AddElementLayout(ElementLayout elementLayout) {
            elementLayout.transform.parent        = this.transform;
            elementLayout.transform.localPosition = Vector3.zero;
            elementLayout.transform.localScale    = Vector3.one;

            elementLayouts.Add(elementLayout);
        }

        public void RemoveElementLayout(ElementLayout elementLayout) {
            elementLayouts.Remove(elementLayout);
            Destroy(elementLayout.gameObject);
        }


        /// <summary>
        /// Sorts the caller's list in place, then adds each ID that passes IsValidSectorID; unlike
        /// AddToSector, it does not check InSector first and logs nothing for rejected IDs.
        /// </summary>
        public void AddToSectors(List<int> sectorIDs) {
            sectorIDs.Sort((x, y) => x - y);
            for (var i = sectorIDs.Count - 1; i >= 0; i--) {
                if (MultiGridEditor.IsValidSectorID(sectorIDs[i])) {
                    SectorIDs.Add(sectorIDs[i]);
                }
            }
            UpdateSectorColors();
        }

        /// <summary>
        /// Invalid IDs are reported with a toast, while an ID already present is ignored silently.
        /// </summary>
        public void AddToSector(int sectorID) {
            if (!MultiGridEditor.IsValidSectorID(sectorID)) {
                Toast.Toast.LogWithConsole("Bad sectorID: " + sectorID, Toast.Toast.LogLevel.Error, 4f);
                return;
            }
            if (InSector(sectorID)) {
                return;
            }
            SectorIDs.Add(sectorID);
            UpdateSectorColors();
        }

        /// <summary>
        /// Does nothing if the cell is not in the source sector, and refuses the move with a toast
        /// if it is already in the target one.
        /// </summary>
        public void MoveToSector(int from, int to) {
            if (!MultiGridEditor.IsValidSectorID(from)) {
                Toast.Toast.LogWithConsole("Bad sectorID: " + from, Toast.Toast.LogLevel.Error, 4f);
                return;
            }
            if (!MultiGridEditor.IsValidSectorID(to)) {
                Toast.Toast.LogWithConsole("Bad sectorID: " + to, Toast.Toast.LogLevel.Error, 4f);
                return;
            }
            if (!InSector(from)) {
                return;
            }
            if (InSector(to)) {
                Toast.Toast.LogWithConsole("CellPosition is already in sector " + to, Toast.Toast.LogLevel.Error, 4f);
                return;
            }
            SectorIDs.Remove(from);
            SectorIDs.Add(to);
            UpdateSectorColors();
        }

        public bool InSector(int sectorID) {
            return SectorIDs.Contains(sectorID);
        }

        public void RemoveFromSector(int sectorID) {
            if (!MultiGridEditor.IsValidSectorID(sectorID)) {
                Toast.Toast.LogWithConsole("Bad sectorID: " + sectorID, Toast.Toast.LogLevel.Error, 4f);
                return;
            }
            if (!InSector(sectorID)) {
                return;
            }
            SectorIDs.Remove(sectorID);
            UpdateSectorColors();
        }


        /// <summary>
        /// The flag makes repeated press or drag-over events fire OnTouchDown only once until a
        /// release or drag-out resets it.
        /// </summary>
        void OnActive() {
            if (!isActive) {
                isActive = true;
                if (OnTouchDown != null) {
                    OnTouchDown(this);
                }
            }
        }

        void OnDeactive() {
            if (isActive) {
                isActive = false;
                if (OnTouchUp != null) {
                    OnTouchUp(this);
                }
            }
        }

        void OnHoverOver() {
            if (!isHovered) {
                isHovered = true;
                if (HoveredOver != null) {
                    HoveredOver(this);
                }
            }
        }

        void OnHoverOut() {
            if (isHovered) {
                isHovered = false;
                if (HoveredOut != null) {
                    HoveredOut(this);
                }
            }
        }


        /// <summary>
        /// Sorting keeps the stripes in ascending sector ID order whichever way IDs were added.
        /// </summary>
        void UpdateSectorColors() {
            SectorIDs.Sort((x, y) => x - y);

            var childList = stripesContainer.GetChildList();
            for (var i = 0; i < childList.Count; i++) {
                Destroy(childList[i].gameObject);
            }

            if (SectorIDs.Count == 0) {
                return;
            }

            // Splits the cell width evenly; for a width of 90 and three sectors each stripe is 30
            // wide, and the integer cast drops any fraction, as with 100 / 3 giving 33.
            stripesContainer.cellWidth = (float)widget.width / SectorIDs.Count;
            for (var i = 0; i < SectorIDs.Count; i++) {
                var go = NGUITools.AddChild(stripesContainer.gameObject, stripe.gameObject);
                go.SetActive(true);
                var gWidget = go.GetComponent<UIWidget>();
                gWidget.width = (int)stripesContainer.cellWidth;
                gWidget.color = MultiGridEditor.sectorColorsByID[SectorIDs[i]];
            }

            stripesContainer.repositionNow = true;
        }
    }
}
