/*
 * Lets the in-game editor define one sector of a multi-grid level, where a sector is the set of
 * grid cells whose SectorIDs contain this component's SectorID. Init assigns and labels the ID.
 * BeginEditing hooks the grid's OnTouch so each touched cell toggles its membership, until
 * StopEditing unhooks it. ValidateSector scans the whole grid, checks the sector's shape and
 * contents, and writes the result to validLabel. Removal strips the ID from every cell, then
 * raises BeingDestroyed before destroying the object; the grid is looked up through
 * SceneComponentProvider on each access rather than held.
 */
using Assets.modules.Toast;
using System;
using Assets.Modules.utils.singletone;
using System.Collections.Generic;
using Assets.scripts.inGame;
using UnityEngine;
using Assets.modules.utils.Json;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class MultiGridSectorEditor : MonoBehaviour
    {
        public UILabel idLabel;
        public UILabel validLabel;
        public UIButton editButton;

        /// <summary>
        /// Set only by Init, and only after the ID passes MultiGridEditor.IsValidSectorID; the grid
        /// cells store this number, so changing it without ReInit leaves the cells pointing at the
        /// old ID.
        /// </summary>
        public int SectorID { get; private set; }

        public event Action<MultiGridSectorEditor> EditButtonClicked;
        public event Action<MultiGridSectorEditor> BeingDestroyed;

        static EditorGrid Grid { get { return SceneComponentProvider.GetComponent(typeof(EditorGrid)) as EditorGrid; } }

        public void Init(int sectorID)
        {
            // An invalid ID is logged and ignored, leaving SectorID and the label as they were.
            if (!MultiGridEditor.IsValidSectorID(sectorID))
            {
                Toast.LogWithConsole("Bad sectorID " + sectorID, Toast.LogLevel.Error, 4);
                return;
            }
                
            SectorID = sectorID;
            idLabel.text = sectorID.ToString();
            idLabel.color = MultiGridEditor.sectorColorsByID[sectorID];
        }

        public void ReInit(int newSectorID)
        {
            // Cells are moved while SectorID still holds the old ID; Init runs only afterwards
            // because it overwrites SectorID, and the loops need the old value to find the cells
            // to move.
            EditorGrid grid = Grid;
            for (int r = 0; r < grid.Height; ++r)
            {
                for (int c = 0; c < grid.Width; ++c)
                {
                    grid[c, r].MoveToSector(SectorID, newSectorID);
                }
            }

            Init(newSectorID);
        }

        public void BeginEditing()
        {
            editButton.gameObject.SetActive(false);
            // Each call adds the handler once more, so calls must be paired with StopEditing; a
            // doubled subscription would toggle a touched cell twice, leaving it unchanged.
            Grid.OnTouch += OnCellPositionTouched;
        }

        public void StopEditing()
        {
            editButton.gameObject.SetActive(true);
            Grid.OnTouch -= OnCellPositionTouched;
        }

        void OnCellPositionTouched(CellPositionLayout cellPos)
        {
            // Toggles membership: a touch on a cell already in the sector removes it, and any
            // other touch adds it.
            if (cellPos.InSector(SectorID))
                cellPos.RemoveFromSector(SectorID);
            else
                cellPos.AddToSector(SectorID);
        }

        public void OnEditButtonClicked()
        {
            if (EditButtonClicked != null)
                EditButtonClicked(this);
        }

        public void OnRemoveButtonClicked()
        {
            // Cells are cleared first, while SectorID is still set and before the object goes
            // away.
            RemoveSelf();
            DestroySelf();
        }

        public void DestroySelf()
        {
            // Listeners are told before Destroy so they can drop their reference; Unity's Destroy
            // takes effect at the end of the frame, not immediately.
            if (BeingDestroyed != null)
                BeingDestroyed(this);
            
            Destroy(gameObject);
        }

        public bool ValidateSector()
        {
            // Checks run in a fixed order and stop at the first failure, which is written to
            // validLabel in red: empty, not rectangle, too wide, too high, missing facade or
            // settings, missing generators. Only a sector passing all of them gets "ok" in white.
            EditorGrid grid = Grid;
            System.Collections.Generic.HashSet<CellPositionLayout> cells = new System.Collections.Generic.HashSet<CellPositionLayout>();
            // Sentinels make the first member cell set all four bounds; they stay unset only when
            // no cell matches, which the empty check catches below.
            int bottomRow = int.MaxValue;
            int topRow = int.MinValue;
            int leftCol = int.MaxValue;
            int rightCol = int.MinValue;

            for (int r = 0; r < grid.Height; ++r)
            {
                for (int c = 0; c < grid.Width; ++c)
                {
                    CellPositionLayout cellPos = grid[c, r];
                    if (!cellPos.SectorIDs.Contains(this.SectorID))
                        continue;
                    
                    if (c < leftCol)
                        leftCol = c;
                    if (c > rightCol)
                        rightCol = c;
                    if (r < bottomRow)
                        bottomRow = r;
                    if (r > topRow)
                        topRow = r;
                    
                    cells.Add(cellPos);
                }
            }

            if (cells.Count == 0)
            {
                validLabel.text = "empty";
                validLabel.color = Color.red;
                return false;
            }

            bool isRect = true;
            // Every cell inside the bounding box must be a member. The loop does not stop at the
            // first hole, so each missing cell is logged. Example: members at (0,0), (1,0) and
            // (0,1) give a 2x2 box with (1,1) missing.
            for (int r = bottomRow; r <= topRow; ++r)
                for (int c = leftCol; c <= rightCol; ++c)
                {
                    CellPositionLayout cp = grid [c, r];
                    if (!cells.Contains(cp))
                    {
                        Toast.LogWithConsole("r: " + r + " c: " + c + " is out of rectangle " + this.SectorID, Toast.LogLevel.Error, 4);
                        isRect = false;
                    }
                }

            if (!isRect)
            {
                validLabel.text = "not rectangle";
                validLabel.color = Color.red;
                return false;
            }

            // Compares index spans, not cell counts: columns 0 through 12 give 12 and pass, while
            // columns 0 through 13 give 13 and fail. The height check below works the same way
            // with 9.
            if (rightCol - leftCol > 12)
            {
                Toast.LogWithConsole("width " + (rightCol - leftCol) + " is more than allowed " + 12, Toast.LogLevel.Error, 4);
                validLabel.text = "too wide";
                validLabel.color = Color.red;
                return false;
            }

            if (topRow - bottomRow > 9)
            {
                Toast.LogWithConsole("height " + (topRow - bottomRow) + " is more than allowed " + 9, Toast.LogLevel.Error, 4);
                validLabel.text = "too high";
                validLabel.color = Color.red;
                return false;
            }

            InGameEditorFacade igef = SceneComponentProvider.GetComponent(typeof(InGameEditorFacade)) as InGameEditorFacade;
            if (igef == null)
            {
                validLabel.text = "missing InGameEditorFacade";
                validLabel.color = Color.red;
                return false;
            }

            InGameSettings igs = igef.inGameSettings;
            if (igs == null)
            {
                validLabel.text = "missing InGameSettings";
                validLabel.color = Color.red;
                return false;
            }

            bool hasGenerator = false;
            // At least one of the level's generator positions must lie in this sector; the search
            // stops at the first hit.
            for (int i = 0; i < igs.GeneratorCellPositions.Count; i++)
            {
                if (cells.Contains(igs.GeneratorCellPositions[i]))
                {
                    hasGenerator = true;
                    break;
                }
            }

            if (!hasGenerator)
            {
                validLabel.text = "missing generators";
                validLabel.color = Color.red;
                return false;
            }
            
            validLabel.text = "ok";
            validLabel.color = Color.white;
            return true;
        }

        void RemoveSelf()
        {
            // Called on removal so no cell keeps this sector ID after its editor is gone.
            EditorGrid grid = Grid;
            for (int r = 0; r < grid.Height; ++r)
                for (int c = 0; c < grid.Width; ++c)
                    grid[c, r].RemoveFromSector(SectorID);
        }
    }
}
