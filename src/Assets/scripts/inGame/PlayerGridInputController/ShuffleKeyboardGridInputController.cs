/*
 * Drives a two-cell selection on the grid from named input axes and a button, evaluated in Update
 * every frame. With no first cell held, the axes move a wrapping cursor that starts at the current
 * sector's first unlocked cell, and pressing the button starts a selection there if the cell
 * validates. While a first cell is held, an axis picks a bounded orthogonal neighbour of it, with
 * x checked before y, and releasing the button finishes the selection when both cells validate or
 * cancels it otherwise. Afterwards two cursor transforms are shown at the first and selected
 * cells. A held axis repeats at most once per its cooldown.
 */
using System.Collections.Generic;
using Assets.scripts.inGame.boosts;
using Assets.Scripts.inGame.InputController;
using Assets.Scripts.inGame.grid;
using UnityEngine;

namespace Assets.Scripts.inGame.PlayerGridInputController
{
    public class ShuffleKeyboardGridInputController : ShufflePlayerGridInputController
    {
        public string xAxisName;

        public string yAxisName;

        public string catchButtonName;

        public float xShiftCooldown;

        public float yShiftCooldown;

        public Transform selectedCellPosCursor;

        public Transform firstCellPosCursor;

        private CellPosition selectedCellPos;

        /// <summary>
        /// Time of the last accepted x step; set to minus the cooldown while the axis rests, so the
        /// next push moves at once.
        /// </summary>
        private float lastXUpdateTime;

        private float lastYUpdateTime;

        public override void init(InGameGrid grid, BoostSwitcher boostController)
        {
            base.init(grid, boostController);
            // Activating the GameObject is what lets Update run; deinit deactivates it again,
            // which stops all input handling.
            base.gameObject.SetActive(value: true);
        }

        public override void deinit()
        {
            base.deinit();
            base.gameObject.SetActive(value: false);
        }

        private void Update()
        {
            // While locked, the cursors are not repositioned either, because the cursor code at
            // the end of Update is skipped too.
            if (generalLockControl)
            {
                return;
            }
            if (firstCell == null)
            {
                if (selectedCellPos == null)
                {
                    selectedCellPos = getDefaultCellPos();
                }
                // Null when there is no grid, no current sector or no unlocked cell; Update then
                // returns before the cursor code runs, so the cursors keep their previous state.
                if (selectedCellPos == null)
                {
                    return;
                }
                int xShift = getXShift();
                int yShift = getYShift();
                selectedCellPos = updateSelectedCellPos(xShift, yShift);
                // GetButtonDown is true only on the frame of the press, so holding the button over
                // a cell that fails validation never starts a selection later.
                if (Input.GetButtonDown(catchButtonName) && validateAsFirstCellPos(selectedCellPos))
                {
                    onStartSelection(selectedCellPos);
                }
            }
            else if (Input.GetButtonUp(catchButtonName))
            {
                // Both cells are validated again at release; if either check fails the selection
                // is cancelled instead of finished.
                if (validateAsFirstCellPos(firstCell) && validateAsSecondCellPos(selectedCellPos))
                {
                    onFinishSelection(selectedCellPos);
                }
                else
                {
                    onCancelSelection();
                }
            }
            else
            {
                int xShift = getXShift();
                // Moves are relative to firstCell, not to the last selected cell, and are bounded
                // without wrapping, so the selection stays one step from the first cell. The y
                // axis is read only when no x move happens, so its cooldown timer is untouched on
                // a frame when x moves.
                if (xShift != 0 && 0 <= firstCell.currentSectorLocalCol + xShift && firstCell.currentSectorLocalCol + xShift < grid.width)
                {
                    selectedCellPos = grid[firstCell.currentSectorLocalCol + xShift, firstCell.currentSectorLocalRow];
                }
                else
                {
                    int yShift = getYShift();
                    if (yShift != 0 && 0 <= firstCell.currentSectorLocalRow + yShift && firstCell.currentSectorLocalRow + yShift < grid.height)
                    {
                        selectedCellPos = grid[firstCell.currentSectorLocalCol, firstCell.currentSectorLocalRow + yShift];
                    }
                }
            }
            // firstCellPosCursor is shown, and placed on the first cell, only while a selection is
            // in progress.
            firstCellPosCursor.gameObject.SetActive(firstCell != null);
            if (firstCell != null)
            {
                firstCellPosCursor.transform.position = firstCell.transform.position;
            }
            // The selected-cell cursor is hidden when it would overlap the first cell, leaving
            // only the first-cell cursor visible there.
            selectedCellPosCursor.gameObject.SetActive(selectedCellPos != null && selectedCellPos != firstCell);
            if (selectedCellPos != null && selectedCellPos != firstCell)
            {
                selectedCellPosCursor.transform.position = selectedCellPos.transform.position;
            }
        }

        private CellPosition getDefaultCellPos()
        {
            if (grid == null || grid.currentSector == null)
            {
                return null;
            }
            List<CellPosition> unlockedCellPositionList = grid.currentSector.unlockedCellPositionList;
            return unlockedCellPositionList.Count > 0 ? unlockedCellPositionList[0] : null;
        }

        private int getXShift()
        {
            int result = 0;
            float axis = Input.GetAxis(xAxisName);
            // Values within 0.05 of zero count as rest. Example with a cooldown of 0.2: pushing at
            // t=1.0 steps and stores 1.0; the next step needs Time.time above 1.2; releasing
            // resets the timer so a new push steps immediately.
            if (Mathf.Abs(axis) < 0.05f)
            {
                lastXUpdateTime = 0f - xShiftCooldown;
            }
            else if (Time.time > lastXUpdateTime + xShiftCooldown)
            {
                if (axis > 0f)
                {
                    result = 1;
                    lastXUpdateTime = Time.time;
                }
                else if (axis < 0f)
                {
                    result = -1;
                    lastXUpdateTime = Time.time;
                }
            }
            return result;
        }

        private int getYShift()
        {
            // Same repeat logic as getXShift, applied to the y axis with its own timestamp and
            // cooldown.
            int result = 0;
            float axis = Input.GetAxis(yAxisName);
            if (Mathf.Abs(axis) < 0.05f)
            {
                lastYUpdateTime = 0f - yShiftCooldown;
            }
            else if (Time.time > lastYUpdateTime + yShiftCooldown)
            {
                if (axis > 0f)
                {
                    result = 1;
                    lastYUpdateTime = Time.time;
                }
                else if (axis < 0f)
                {
                    result = -1;
                    lastYUpdateTime = Time.time;
                }
            }
            return result;
        }

        private CellPosition updateSelectedCellPos(int xShift, int yShift)
        {
            if (xShift == 0 && yShift == 0)
            {
                return selectedCellPos;
            }
            // Adding the width or height before % keeps the index non-negative for a -1 shift, so
            // the cursor wraps around. Example with width 8: column 0 with shift -1 gives
            // (0-1+8)%8 = 7, and column 7 with shift +1 gives 0.
            return grid[(selectedCellPos.currentSectorLocalCol + xShift + grid.width) % grid.width, (selectedCellPos.currentSectorLocalRow + yShift + grid.height) % grid.height];
        }

        /// <summary>
        /// Left empty: this controller shows its selection through the two cursor transforms set in
        /// Update.
        /// </summary>
        protected override void UpdateCellPositionSelectionView(CellPosition cellPos)
        {
        }
    }
}
