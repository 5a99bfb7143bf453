/*
 * Keeps a list of sector editor widgets in step with the sector IDs painted on the editor grid.
 * Each editor's sector ID equals its list index, from 0 upward. Rebuilding from the grid, adding
 * and removing all renumber to keep that true. Each ID picks a colour from sectorColorsByID, whose
 * length caps the number of sectors. Only one editor is in editing mode at a time. Validation
 * checks each sector and that no simple cell lies outside every sector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Modules.utils.singletone;
using Assets.modules.Toast;
using Assets.scripts.inGame;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class MultiGridEditor : Singleton<MonoBehaviour>
    {

        public MultiGridSectorEditor sectorEditor;
        public UITable container;
        public UILabel validLabel;
        public UIInput thresholdInput;

        /// <summary>
        /// Indexed by sector ID; its length (six) is the maximum sector count, and other views use
        /// it to colour IDs.
        /// </summary>
        public static readonly Color[] sectorColorsByID =
        { Color.magenta, Color.green , Color.red, Color.blue , Color.yellow , Color.cyan};

        public static int MaxGridSectors
        {
            get
            {
                return sectorColorsByID.Length;
            }
        }
        /// <summary>
        /// Returns 0 for text that is not a whole number or is negative, so "abc" and "-3" both
        /// give 0.
        /// </summary>
        public int TransitionThreshold
        {
            get
            {
                var res = 0;
                if (int.TryParse(thresholdInput.value,out res))
                {
                    if (res >= 0)
                    {
                        return res;
                    }    
                }
                return 0;
            }
            set
            {
                thresholdInput.value = value.ToString();
            }
        }
        /// <summary>
        /// Returns null until the grid exists. If no editors exist yet, it first rebuilds them from
        /// the grid. The IDs come out in list order, which is 0, 1, 2, ...
        /// </summary>
        public List<int> CurrentSectorIDs
        {
            get
            {
                if (!Grid.IsCreated)
                {
                    return null;
                }
                if (sectors.Count == 0)
                {
                    OnGridCreated(this.Grid);
                }
                var res = new List<int>(sectors.Count);
                for (int i = 0; i < sectors.Count; i++)
                {
                    res.Add(sectors[i].SectorID);
                }
                return res;
            }
        }
        private List<MultiGridSectorEditor> sectors = new List<MultiGridSectorEditor>();

        /// <summary>
        /// Because IDs equal list positions, the next ID is the current count, or -1 once all
        /// colours are taken.
        /// </summary>
        private int NextSectorID
        {
            get
            {
                if (sectors.Count + 1 > MaxGridSectors)
                {
                    return -1;
                }
                return sectors.Count;
            }
        }
        /// <summary>
        /// Looked up through SceneComponentProvider on every access rather than cached.
        /// </summary>
        private EditorGrid Grid
        {
            get { return SceneComponentProvider.GetComponent(typeof(EditorGrid)) as EditorGrid; }
        }
        public static bool IsValidSectorID(int sectorID)
        {
            return sectorID >= 0 && sectorID < MaxGridSectors;
        }
        /// <summary>
        /// Creates the next sector and immediately switches editing to it.
        /// </summary>
        public void OnAddSectorButton()
        {
            var nextSectorid = NextSectorID;
            if (nextSectorid == -1)
            {
                Toast.LogWithConsole("Cant add more sectors", Toast.LogLevel.Error);
                return;
            }
            var newSector = CreateNewSectorEditor(nextSectorid);
            if (newSector == null)
            {
                return;
            }
            OnEditSectorButtonClicked(newSector);
        }
        public void OnValidateButton()
        {
            this.ValidateSectors();
        }
        private MultiGridSectorEditor CreateNewSectorEditor(int id)
        {
            if (!IsValidSectorID(id))
            {
                Toast.LogWithConsole("Bad sector id " + id, Toast.LogLevel.Error);
                return null;
            }
            var newSectorObject = NGUITools.AddChild(container.gameObject, sectorEditor.gameObject);
            newSectorObject.SetActive(true);
            var newSector = newSectorObject.GetComponent<MultiGridSectorEditor>();
            newSector.Init(id);
            newSector.EditButtonClicked += OnEditSectorButtonClicked;  
            newSector.BeingDestroyed += OnSectorDestroy;
            sectors.Add(newSector);
            container.Reposition();
            return newSector;
        }
        /// <summary>
        /// Stops every editor before starting the chosen one, so at most one sector is in editing
        /// mode.
        /// </summary>
        private void OnEditSectorButtonClicked(MultiGridSectorEditor sector)
        {
            for (int i = 0; i < this.sectors.Count; i++)
            {
                this.sectors[i].StopEditing();
            }
            sector.BeginEditing();
        }
        /// <summary>
        /// Unsubscribes and removes the editor, then renumbers the survivors to close the gap. With
        /// sectors 0, 1, 2, removing 1 leaves [0, 2], and the second is re-initialised as 1.
        /// </summary>
        private void OnSectorDestroy(MultiGridSectorEditor sector)
        {
            sector.EditButtonClicked -= OnEditSectorButtonClicked;
            sector.BeingDestroyed -= OnSectorDestroy;
            sector.StopEditing();
            sectors.Remove(sector);
            for (int i = 0; i < sectors.Count; i++)
            {
                if (sectors[i].SectorID != i)
                {
                    sectors[i].ReInit(i);
                }    
            }
            container.repositionNow = true;
        }
        /// <summary>
        /// Discards all editors and creates one per distinct valid sector ID found in the grid's
        /// cells, logging and skipping invalid IDs. They are then sorted by ID, given matching
        /// sibling order, and renumbered to 0..n-1. A grid using only IDs 1 and 3 ends with editors
        /// 0 and 1.
        /// </summary>
        private void OnGridCreated(EditorGrid grid)
        {
            // The field is replaced before the old editors are destroyed. If DestroySelf raises
            // BeingDestroyed, OnSectorDestroy then works on the new list rather than the one this
            // loop walks.
            var oldSectors = sectors;
            sectors = new List<MultiGridSectorEditor>();
            for (int i = oldSectors.Count-1; i >= 0; i--)
            {
                oldSectors[i].DestroySelf();
            }
            for (int r = 0; r < grid.Height; r++)
            {
                for (int c = 0; c < grid.Width; c++)
                {
                    if (grid[c,r].SectorIDs.Count == 0)
                    {
                        continue;
                    }  
                    foreach (var id in grid[c,r].SectorIDs)
                    {
                        if (!IsValidSectorID(id))
                        {
                            Toast.LogWithConsole("Bad sector id: " + id, Toast.LogLevel.Error);
                            continue;
                        }
                        bool isExist = false;
                        for (int sectorEditorID = 0; sectorEditorID < sectors.Count; sectorEditorID++)
                        {
                            if (sectors[sectorEditorID].SectorID == id)
                            {
                                isExist = true;
                                break;
                            }
                        }
                        if (!isExist)
                        {
                            CreateNewSectorEditor(id);
                        }
                    }
                }
            }
            sectors.Sort((x, y) =>
            {
                return x.SectorID - y.SectorID;
            });
            for (int i = 0; i < sectors.Count; i++)
            {
                sectors[i].transform.SetSiblingIndex(i);
                if (sectors[i].SectorID != i)
                {
                    sectors[i].ReInit(i);
                }
            }
            container.repositionNow = true;
        }
        /// <summary>
        /// Subscribes for later grid rebuilds and catches up at once if the grid already exists.
        /// </summary>
        private void OnEnable()
        {
            Grid.GridCreated += OnGridCreated;
            if (Grid.IsCreated)
            {
                OnGridCreated(Grid);
            }
        }
        /// <summary>
        /// Null checks cover a grid or editors that Unity has already destroyed during teardown.
        /// </summary>
        private void OnDisable()
        {
            if (Grid != null)
            {
                Grid.GridCreated -= OnGridCreated;    
            }
            for (int i = 0; i < this.sectors.Count; i++)
            {
                if (this.sectors[i] != null)
                {
                    this.sectors[i].StopEditing();    
                }
            }
        }
        /// <summary>
        /// Runs ValidateSector on every sector; the call sits before the &amp;&amp; so later
        /// sectors are still checked after one fails. Only if all pass does it scan each cell with
        /// no sector. Every such cell holding a SimpleCellModel layout is logged, and the scan goes
        /// on so all are reported. The label reads "ok" only when none are found.
        /// </summary>
        private void ValidateSectors()
        {
            var validAll = true;
            for (int i = 0; i < this.sectors.Count; i++)
            {
                validAll = this.sectors[i].ValidateSector() && validAll;
            }
            if (!validAll)
            {
                validLabel.text = "Bad sectors";
                validLabel.color = Color.red;
                return;
            }
            var grid = this.Grid;
            for (int r = 0; r < grid.Height; r++)
            {
                for (int c = 0; c < grid.Width; c++)
                {
                    var positionLayout = grid[c, r];
                    if (positionLayout.SectorIDs.Count == 0)
                    {
                        foreach (var layout in positionLayout.ElementLayouts)
                        {
                            var ceil = layout.GetModel() as SimpleCellModel;
                            if (ceil != null)
                            {
                                Toast.LogWithConsole("r: " + r + " c: " + c + " is out of any sector",Toast.LogLevel.Error);
                                this.validLabel.text = "some layout is out of sector";
                                this.validLabel.color = Color.red;
                                validAll = false;
                                break;
                            }
                        }
                    }    
                }
            }
            if (validAll)
            {
                this.validLabel.text = "ok";
                this.validLabel.color = Color.white;
            }
        }
    }
}
