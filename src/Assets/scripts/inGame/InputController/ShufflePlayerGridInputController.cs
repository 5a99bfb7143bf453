/*
 * Turns touches on grid cells into a two-cell swap selection and drags the touched block for
 * feedback. Touch handlers are attached only to the current sector's cell positions. A first valid
 * touch sets firstCell, and touching a valid orthogonal neighbour or dragging the block beyond
 * maxDrag sets secondCell and raises finishSelectionEventHandler with both cells. A quick second
 * tap on the same double-tap-damageable block damages it through DamagingManager instead. Invalid
 * touches, control-lock changes and the selected block starting to collapse cancel the selection,
 * snap the dragged block back and raise cancelSelectionEventHandler.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.boosts;
using Assets.Modules.utils.singletone;
using Damaging;
using Tweeners;

namespace Assets.Scripts.inGame.InputController
{
    public class ShufflePlayerGridInputController : InGame.PollingPlayerGridInputController
    {
        private const string highSortingLayerName = "flyingTarget";

        /// <summary>
        /// Longest gap in unscaled seconds between two taps on the same selected cell for them to
        /// count as a double tap.
        /// </summary>
        private const float TOUCH_TRESHOLD = 0.3f;
        #region Inspector properties

        [SerializeField]
        private SelectCornerChooser cellPositionSelectionView;

        #endregion

        private ShuffleTweenController shuffleTweenController;

        #region Events

        public event Action<CellPosition> startSelectionEventHandler;
        public event Action<CellPosition, CellPosition> finishSelectionEventHandler;
        public event Action<CellPosition, CellPosition> cancelSelectionEventHandler;

        #endregion

        public override void init(InGameGrid grid, BoostSwitcher boostController)
        {
            base.init(grid, boostController);

            shuffleTweenController = ShuffleTweenController.Instance;

            // Drag limit in grid units, e.g. a cell 1.0 wide with fraction 0.3 lets the block move
            // 0.3 horizontally before the drag counts as leaving the cell.
            maxDrag = new Vector2(grid.cellWidth*maxDragCellPosFraction.x, grid.cellHeight*maxDragCellPosFraction.y);
        }

        public override void deinit()
        {
            // Removes the touch handlers from every global cell position, covering whichever
            // sector they were attached to.
            List<CellPosition> cellPositionList = grid.globalCellPositionList;
            for (int i = cellPositionList.Count - 1; i >= 0; i--)
            {
                CellPosition cellPos = cellPositionList[i];
                cellPos.onTouchDownEvent -= OnTouchDown;
                cellPos.onTouchDragEvent -= OnTouchDrag;
                cellPos.onTouchUpEvent -= OnTouchUp;
            }

            base.deinit();
        }

        protected override void onChangeLockControl()
        {
            base.onChangeLockControl();

            // A lock change while a first cell is chosen drops the pending selection so no swap
            // finishes on stale input.
            if (firstCell != null)
            {
                onCancelSelection();
            }
        }

        #region Event handler

        protected override void OnGridSectorChanged()
        {
            // Handlers are removed from all global positions before the current sector's are
            // attached, so only visible cells report touches and no position receives them twice.
            List<CellPosition> oldCellPositionList = grid.globalCellPositionList;
            for (int i = oldCellPositionList.Count - 1; i >= 0; i--)
            {
                CellPosition cellPos = oldCellPositionList[i];
                cellPos.onTouchDownEvent -= OnTouchDown;
                cellPos.onTouchDragEvent -= OnTouchDrag;
                cellPos.onTouchUpEvent -= OnTouchUp;
            }

            List<CellPosition> newCellPositionList = grid.currentSector.allCellPositionList;
            for (int i = newCellPositionList.Count - 1; i >= 0; i--)
            {
                CellPosition cellPos = newCellPositionList[i];
                cellPos.onTouchDownEvent += OnTouchDown;
                cellPos.onTouchDragEvent += OnTouchDrag;
                cellPos.onTouchUpEvent += OnTouchUp;
            }
        }

        public Vector2 maxDragCellPosFraction = new Vector2(0.3f, 0.3f);

        private CellPosition _firstCell;

        public CellPosition firstCell
        {
            get { return _firstCell; }
            protected set
            {
                // Assigning the same cell again is ignored.
                if (value == _firstCell)
                    return;
                _firstCell = value;
            }
        }

        private CellPosition _secondCell;

        public CellPosition secondCell
        {
            get { return _secondCell; }
            protected set
            {
                if (value == _secondCell)
                    return;
                _secondCell = value;
            }
        }

        Vector2 maxDrag = Vector2.zero;


        protected void OnTouchDown(CellPosition cellPos)
        {
            if (generalLockControl)
                return;

            // Double tap: same selected cell, within TOUCH_TRESHOLD of the previous tap, still
            // valid as a first cell and carrying a block that accepts double-tap damage.
            if (cellPos == firstCell && Time.unscaledTime - lastTouchTime <= TOUCH_TRESHOLD
                && validateAsFirstCellPos(cellPos) && cellPos.cell.block.isDoubleTapDamaged)
            {
                // Resetting the timestamp to the constant 0.3 means a further tap only counts
                // again while unscaledTime is at most 0.6, so the same double tap is not reused.
                lastTouchTime = TOUCH_TRESHOLD;

                var damagingManager = SceneComponentProvider.GetComponent(typeof (DamagingManager)) as DamagingManager;
                // Without a DamagingManager the tap does nothing and the selection stays as it
                // was.
                if (damagingManager == null) return;
                
                damagingManager.DamageCellPositions(new List<CellPosition>{cellPos}, DamageType.Match3, false, false);

                if (doubleTapUsedEvent != null)
                    doubleTapUsedEvent.Invoke();
                return;
            }

            // Recorded for every other tap, valid or not, as the reference for the next double-tap
            // check.
            lastTouchTime = Time.unscaledTime;

            // Four cases: nothing selected starts a selection; the same cell restarts the drag or
            // cancels if it is no longer valid; a valid neighbour finishes the swap; anything else
            // cancels and tries to start over from the touched cell.
            if (firstCell == null)
            {
                if (validateAsFirstCellPos(cellPos))
                {
                    TouchMove(cellPos.cell.block);
                    onStartSelection(cellPos);

                    FirstCellBlock = cellPos.cell.block;
                    // Hooks the chosen block so that its collapse cancels the selection and its
                    // destruction drops these hooks.
                    FirstCellBlock.StartingCollapse      += Block_StartingCollapse;
                    FirstCellBlock.destroyEventHandler   += releaseFirstCellBlock;
                }
            }
            else if (firstCell == cellPos)
            {
                if (validateAsFirstCellPos(cellPos))
                {
                    TouchMove(cellPos.cell.block);
                }
                else
                {
                    onCancelSelection();
                }
            }
            else if (validateAsSecondCellPos(cellPos) && validateAsFirstCellPos(firstCell))
            {
                onFinishSelection(cellPos);
            }
            else
            {
                onCancelSelection();
                if(validateAsFirstCellPos(cellPos))
                {
                    TouchMove(cellPos.cell.block);
                    onStartSelection(cellPos);
                }
            }



        }

        private void Block_StartingCollapse(Block obj)
        {
            onCancelSelection();
        }

        public void TouchMove(Block block)
        {
            // When MoveForMouse is off, selection still works but the block view is not dragged.
            if (!shuffleTweenController.MoveForMouse) 
                return;

            // A block already in a tween is left alone so the drag does not fight the tween for
            // its position.
            if (block.isTweening) 
                return;

            // Drag offsets in OnTouchDrag are measured from this world-space touch point.
            dragStartPos = (Vector2) currentActiveTouch.currentWorldPosition;
            dragTarget = block;
            dragTarget.touchBlock = true;
            // Moves the block's sprites to a higher sorting layer so it draws above neighbours
            // while dragged; StopBlockDragging restores the default.
            dragTarget.view.Sprites.setSortingLayer(highSortingLayerName);
         
        }


        protected void onStartSelection(CellPosition cellPos)
        {
            firstCell = cellPos;

            UpdateCellPositionSelectionView(cellPos);

            if (startSelectionEventHandler != null)
            {
                startSelectionEventHandler(cellPos);
            }
        }

        protected void onCancelSelection()
        {
            // Drag reset and hook release come first, and the old cells are captured before
            // clearing so the cancel event still receives them.
            CancelBlockDragging();
            releaseFirstCellBlock();
            

            CellPosition cp = firstCell, cs = secondCell;
            firstCell = secondCell = null;
            FirstCellBlock = null;
            UpdateCellPositionSelectionView(null);
            
            if (cancelSelectionEventHandler != null)
            {
                cancelSelectionEventHandler(cp, cs);
            }
        }

        protected void onFinishSelection(CellPosition cellPos)
        {
            // The event is raised before the cells are cleared so handlers can read firstCell and
            // secondCell.
            CancelBlockDragging();
            secondCell = cellPos;

            UpdateCellPositionSelectionView(null);
            if (finishSelectionEventHandler != null)
            {
                finishSelectionEventHandler(firstCell, secondCell);
            }

            releaseFirstCellBlock();
            firstCell = secondCell = null;
        }

        /// <summary>
        /// Optional parameters fit the block destroy event's signature. The destroy hook is removed
        /// from the tracked block and from any block passed in.
        /// </summary>
        private void releaseFirstCellBlock(Block b = null, bool t= true)
        {
            if (FirstCellBlock != null)
            {
                FirstCellBlock.StartingCollapse   -= Block_StartingCollapse;
                FirstCellBlock.destroyEventHandler -= releaseFirstCellBlock;
                FirstCellBlock = null;
            }
            // Also unhooks a block passed in by its destroy event even if it is no longer the
            // tracked one.
            if (b != null) b.destroyEventHandler -= releaseFirstCellBlock;
        }

        protected bool validateAsFirstCellPos(CellPosition cellPos)
        {
            // A first cell needs an existing block that is dynamic, shufflable and not collapsing,
            // and neither the position nor isLock may report it locked.
            return
                cellPos                        != null
             && cellPos.cell                   != null
             && !cellPos.IsLock
             && cellPos.cell.block             != null
             && cellPos.cell.block.@dynamic
             && !cellPos.cell.block.UnShufflable
             && !isLock(cellPos)
             && !cellPos.cell.block.isCollapsing
             && !cellPos.cell.block.IsKindaCollapsing
                ;
        }

        protected bool validateAsSecondCellPos(CellPosition cellPos)
        {
            // The second cell may be empty, but it must differ from firstCell, be its orthogonal
            // neighbour and pass WillLink and WillShuffle against it; a block there obeys the same
            // rules as a first-cell block.
            return cellPos != null
                   && cellPos.cell != null
                   && !cellPos.IsLock
                   && cellPos != firstCell
                   && cellPos.WillLink(firstCell)
                   && cellPos.WillShuffle(firstCell)
                   && grid.isOrthogonalNaighborCellPositions(firstCell, cellPos)
                   && !isLock(cellPos)
                   && (cellPos.cell.block == null ||
                       cellPos.cell.block.@dynamic && !cellPos.cell.block.UnShufflable &&
                       !cellPos.cell.block.isCollapsing && !cellPos.cell.block.IsKindaCollapsing);
        }


        protected virtual void UpdateCellPositionSelectionView(CellPosition cellPos)
        {
            if (cellPositionSelectionView != null)
                cellPositionSelectionView.UpdateSelection(cellPos);
        }

        protected void OnTouchDrag(CellPosition cellPos)
        {
            if (dragTarget == null)
                return;

            // A block that started tweening is released without resetting its position, leaving it
            // to the tween.
            if (dragTarget.isTweening)
            {
                StopBlockDragging();
                return;
            }

            // If touchBlock was cleared while dragging, the block snaps back and the drag ends.
            if (!dragTarget.touchBlock)
            {
                CancelBlockDragging();
                return;
            }

            // The touch movement is converted into the block parent's local space, so the offset
            // compares directly with maxDrag in grid units.
            Vector2 off = dragTarget.transform.parent.InverseTransformVector((Vector2) currentActiveTouch.currentWorldPosition - dragStartPos);

            // Example with maxDrag (0.3, 0.3): an offset of (0.5, 0.1) is clamped to (0.3, 0.1),
            // shown there, and treated as leaving the cell.
            if (off.x > maxDrag.x || off.x < -maxDrag.x || off.y > maxDrag.y || off.y < -maxDrag.y)
            {
                off.x = Mathf.Clamp(off.x, -maxDrag.x, maxDrag.x);
                off.y = Mathf.Clamp(off.y, -maxDrag.y, maxDrag.y);
                dragTarget.transform.localPosition = off;
                OnDraggedOut(off);
                return;
            }
            else
            {
                dragTarget.transform.localPosition = off;
            }
        }

        protected void OnDraggedOut(Vector2 direction)
        {
            int xdelta = 0;
            int ydelta = 0;

            // The larger axis picks the direction and ties go vertical: (0.3, -0.3) gives ydelta
            // -1, (0.3, 0.1) gives xdelta +1.
            if (Mathf.Abs(direction.y) >= Mathf.Abs(direction.x))
            {
                ydelta = direction.y > 0 ? 1 : -1;
            }
            else
            {
                xdelta = direction.x > 0 ? 1 : -1;
            }

            // The neighbour is looked up in sector-local coordinates, one step from firstCell in
            // the chosen direction.
            CellPosition cellPos = grid.GetCellPositionForced(firstCell.currentSectorLocalCol + xdelta,
                firstCell.currentSectorLocalRow + ydelta);

            if (validateAsSecondCellPos(cellPos))
            {
                // Stopping without the snap-back keeps the clamped offset; the CancelBlockDragging
                // inside onFinishSelection then finds no drag target.
                StopBlockDragging();
                onFinishSelection(cellPos);
            }
            else
            {
                CancelBlockDragging();
            }
        }

        protected void OnTouchUp(CellPosition cellPos)
        {
            // Lifting the finger snaps a dragged block back; the selection itself remains for a
            // later tap on a neighbour.
            CancelBlockDragging();
        }

        protected void CancelBlockDragging()
        {
            if (dragTarget == null)
                return;
            // Offsets are applied as localPosition, so zero returns the block to its cell.
            dragTarget.transform.localPosition = Vector3.zero;
            StopBlockDragging();
        }

        protected void StopBlockDragging()
        {
            if (dragTarget == null)
                return;
            dragTarget.touchBlock = false;
            dragTarget.view.Sprites.setDefaultSortingLayer();
            dragTarget        = null;
        }

        public event Action doubleTapUsedEvent;

        private Block dragTarget;
        private Vector2 dragStartPos;
        private Block FirstCellBlock;
        private float lastTouchTime;

        #endregion
    }
}
