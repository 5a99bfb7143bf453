/*
 * Binds a level editor panel to level settings and lets the user mark generator, catch and spawn
 * cells on an editor grid. InGameSettings reads and writes its values (moves, flags, star scores,
 * amounts, wind animation) through UI inputs. It keeps three lists of chosen cell positions, each
 * paired with a dictionary of marker objects parented to those cells. MakeMarkers rebuilds them
 * from level models while hidden, OnEnable subscribes to grid events and shows them, and OnDisable
 * undoes both. Toggling a generator cell also adds or clears an entry in GenerationSettings, a
 * column-by-row array of per-generator block chances plus shared per-view MaxOnGrid limits.
 * GridResetWidget asks the editor for an empty level of a typed size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Match3Editor;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.Match3Editor.InGameEditor4;
using Assets.modules.Toast;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    /// <summary>
    /// Each property below reads from or writes to a UI control directly, with no cached copy, so a
    /// value is only as valid as the text currently in its input.
    /// </summary>
    public class InGameSettings : MonoBehaviour
    {
        [SerializeField]
        private UIInput tntMovesInput;
        [SerializeField]
        private UIToggle isBossToggle;

        [SerializeField]
        private UIToggle isAdaptivityEnabled;
        
        [SerializeField]
        private UIInput scoreOn1StarInput;

        [SerializeField]
        private UIInput scoreOn2StarInput;

        [SerializeField]
        private UIInput scoreOn3StarInput;

        [SerializeField]
        private UIToggle isTimesToggle;

        [SerializeField]
        private UIInput resourceAmountInput;

        [SerializeField]
        private UIInput amuletAmountInput;

        [SerializeField]
        private UIInput difficultLevelInput;

        [SerializeField]
        private UIToggle disableFlyThroughHoles;

        [SerializeField]
        private UIToggle nightToggle;

        [SerializeField]
        private UIPopupList windAnimationList;

        /// <summary>
        /// Maps the popup list labels to the stored wind animation codes; the codes are not in
        /// label order, so "Full Animation" is 2 and "Wait Turn 2" is 3.
        /// </summary>
        private Dictionary<string, int> windAnimDict = new Dictionary<string, int>
        {
            {"No Animation", 0},
            {"Wait Turn 1", 1},
            {"Full Animation", 2},
            {"Wait Turn 2", 3}
        };
        /// <summary>
        /// Shared with the generator popups and the hover window; OnCellPosTouch calls into it, so
        /// it must be assigned before the generator toggle is used.
        /// </summary>
        private GenerationSettings _genSettings;
        public GenerationQueuesModel queues;

        [SerializeField]
        EditorGrid grid;

        [SerializeField]
        UIToggle selectGeneratorCellPositions;
        [SerializeField]
        GameObject generatorCellPosMarkerPrefab;

        [SerializeField]
        UIToggle selectCatchCellPositions;
        [SerializeField]
        GameObject catchCellPosMarkerPrefab;

        [SerializeField]
        UIToggle selectSpawnCellPositions;
        [SerializeField]
        GameObject spawnCellPosMarkerPrefab;

        [SerializeField]
        GeneratorSettingsHoverWindow generatorSettingsHoverWindow;

        [SerializeField]
        string singleGeneratorSettingsPopupName = "SingleGeneratorSettings";

        [SerializeField]
        string allGeneratorSettingsPopupName = "AllGeneratorSettings";

        [SerializeField]
        string[] allowedViews;

        /// <summary>
        /// Each position list is paired with the marker dictionary of the same kind further down,
        /// keyed by the same layout objects; touch handling keeps both in step.
        /// </summary>
        [HideInInspector]
        public List<CellPositionLayout> GeneratorCellPositions = new List<CellPositionLayout>();

        [HideInInspector]
        public List<CellPositionLayout> CatchCellPositions = new List<CellPositionLayout>();

        [HideInInspector]
        public List<CellPositionLayout> SpawnCellPositions = new List<CellPositionLayout>();

        Dictionary<CellPositionLayout, GameObject> catchCellPosMarkers = new Dictionary<CellPositionLayout, GameObject>();
        Dictionary<CellPositionLayout, GameObject> generatorCellPosMarkers = new Dictionary<CellPositionLayout, GameObject>();
        Dictionary<CellPositionLayout, GameObject> spawnCellPosMarkers = new Dictionary<CellPositionLayout, GameObject>();

        public GenerationSettings genSettings { get { return _genSettings; } set { _genSettings = value; } }

        /// <summary>
        /// int.Parse throws FormatException when the input holds empty or non-numeric text such as
        /// "" or "12a"; the other integer properties behave the same way.
        /// </summary>
        public int TntMoves
        {
            get { return int.Parse(tntMovesInput.value); }
            set { tntMovesInput.value = value.ToString(); }
        }

        public bool IsBoss
        {
            get { return isBossToggle.value; }
            set { isBossToggle.value = value; }
        }

        public bool IsAdaptivityEnabled
        {
            get { return isAdaptivityEnabled.value; }
            set { isAdaptivityEnabled.value = value; }
        }

        public bool DisableFlyThroughHoles
        {
            get { return disableFlyThroughHoles.value; }
            set { disableFlyThroughHoles.value = value; }
        }

        public bool IsNight
        {
            get { return nightToggle.value; }
            set { nightToggle.value = value; }
        }

        public int WindAnimation
        {
            get
            {
                int result = 0;
                // TryGetValue sets result to 0 when the current label is not a key, so an unknown
                // or empty selection reads as 0, the "No Animation" code.
                windAnimDict.TryGetValue(windAnimationList.value, out result);
                return result;
            }
            set
            {
                // Searches by value for the first matching label; a code with no label, such as 5,
                // matches nothing, and the list keeps its current selection.
                foreach(var pair in windAnimDict)
                {
                    if(pair.Value == value)
                    {
                        windAnimationList.value = pair.Key;
                        break;
                    }
                }
            }
        }

        public int ScoreOn1Star
        {
            get { return int.Parse(scoreOn1StarInput.value); }
            set { scoreOn1StarInput.value = value.ToString(); }
        }
        public int ScoreOn2Star
        {
            get { return int.Parse(scoreOn2StarInput.value); }
            set { scoreOn2StarInput.value = value.ToString(); }
        }
        public int ScoreOn3Star
        {
            get { return int.Parse(scoreOn3StarInput.value); }
            set { scoreOn3StarInput.value = value.ToString(); }
        }

        public bool IsMoves
        {
            // The toggle marks a timed level, so IsMoves is its inverse: toggle on gives false,
            // and setting IsMoves to true turns the toggle off.
            get { return !isTimesToggle.value; }
            set { isTimesToggle.value = !value; }
        }

        public int ResourceAmount
        {
            get { return int.Parse(resourceAmountInput.value); }
            set { resourceAmountInput.value = value.ToString(); }
        }

        public int DifficultLevel
        {
            get
            {
                return int.Parse(difficultLevelInput.value);
            }
            set
            {
                difficultLevelInput.value = value.ToString();
            }
        }

        public int AmuletAmount
        {
            get { return int.Parse(amuletAmountInput.value); }
            set { amuletAmountInput.value = value.ToString(); }
        }

        /// <summary>
        /// Rebuilds all three position sets from level data. For each grid position, every cell id
        /// in its stack is looked up in cellModels to detect generator and catch cells, while spawn
        /// positions are matched by column and row against spawnCellPositionModels. Each hit adds
        /// the layout to its list and parents a marker at the cell's position. Generator and spawn
        /// markers, and catch markers that get recorded, are left inactive until ActivateMarkers or
        /// OnEnable shows them.
        /// </summary>
        public void MakeMarkers(List<CellPositionModel> cellPosModel, List<CellModel> cellModels, List<SpawnCellPositionModel> spawnCellPositionModels)
        {
            generatorCellPosMarkers.Clear();
            GeneratorCellPositions.Clear();

            catchCellPosMarkers.Clear();
            CatchCellPositions.Clear();

            spawnCellPosMarkers.Clear();
            SpawnCellPositions.Clear();

            foreach (var pos in cellPosModel)
            {
                // Only a position past both the width and the height is skipped here; on a 9 by 9
                // grid (9, 9) is skipped, but (9, 2) goes on to the grid lookup.
                if (pos.Column >= grid.Width && pos.Row >= grid.Height)
                {
                    continue;
                }

                foreach (var cell in pos.CellStack)
                {
                    if (IsGeneratorCell(cell, cellModels))
                    {
                        // The continue below moves to the next cell id in the same stack, not to
                        // the next grid position.
                        var cellPos = grid[pos.Column, pos.Row];
                        if (cellPos == null)
                        {
                            continue;
                        }

                        GeneratorCellPositions.Add(cellPos);
                        var GO = NGUITools.AddChild(cellPos.gameObject, generatorCellPosMarkerPrefab);
                        Transform tr = GO.transform;
                        tr.position = cellPos.transform.position;
                        // There is no ContainsKey check in this branch, so a stack holding two
                        // generator cells at one position makes Dictionary.Add throw
                        // ArgumentException.
                        generatorCellPosMarkers.Add(cellPos, GO.gameObject);
                        NGUITools.SetActive(GO.gameObject, false);
                    }

                    if (IsCatchCell(cell, cellModels))
                    {
                        var cellPos = grid[pos.Column, pos.Row];
                        if (cellPos == null)
                        {
                            continue;
                        }

                        CatchCellPositions.Add(cellPos);
                        var GO = NGUITools.AddChild(cellPos.gameObject, catchCellPosMarkerPrefab);
                        Transform tr = GO.transform;
                        tr.position = cellPos.transform.position;
                        // The marker is already created and the position already added to the list
                        // when this check runs; on a repeated catch cell the loop moves on without
                        // recording or hiding the new marker.
                        if (catchCellPosMarkers.ContainsKey(cellPos))
                        {
                            continue;
                        }
                        catchCellPosMarkers.Add(cellPos, GO.gameObject);
                        
                        NGUITools.SetActive(GO.gameObject, false);
                    }
                }

                // Spawn detection depends on the position alone, not on the cell stack, so it runs
                // once per position after the stack loop.
                if (IsSpawnCell(pos, spawnCellPositionModels))
                {
                    var cellPos = grid[pos.Column, pos.Row];
                    if (cellPos == null)
                    {
                        // Unlike the checks inside the stack loop, this continue skips to the next
                        // grid position.
                        continue;
                    }

                    SpawnCellPositions.Add(cellPos);
                    var GO = NGUITools.AddChild(cellPos.gameObject, spawnCellPosMarkerPrefab);
                    Transform tr = GO.transform;
                    tr.position = cellPos.transform.position;
                    if (spawnCellPosMarkers.ContainsKey(cellPos))
                    {
                        continue;
                    }
                    spawnCellPosMarkers.Add(cellPos, GO.gameObject);

                    NGUITools.SetActive(GO.gameObject, false);
                }
            }

        }

        public void OnOpenAllGeneratorSettingsClicked()
        {
            // The callback casts the opened popup; if the named popup is not an
            // AllGeneratorSettingsPopup, the cast gives null and Setup throws
            // NullReferenceException.
            Singleton<PopupManager>.Instance.OpenPopup(allGeneratorSettingsPopupName, (p) =>
            {
                (p as AllGeneratorSettingsPopup).Setup(genSettings, allowedViews);
            });
        }

        /// <summary>
        /// Scans linearly, and the first model whose Id matches decides the result; an id missing
        /// from cellModels counts as not a generator. The type is compared as an exact string.
        /// </summary>
        private bool IsGeneratorCell(int cell, List<CellModel> cellModels)
        {
            foreach (var m in cellModels)
            {
                if (m.Id == cell)
                {
                    return m.Type == "block generator cell";
                }
            }
            return false;
        }

        private bool IsCatchCell(int cell, List<CellModel> cellModels)
        {
            foreach (var m in cellModels)
            {
                if (m.Id == cell)
                {
                    return m.Type == "block catch cell";
                }
            }
            return false;
        }

        private bool IsSpawnCell(CellPositionModel cellPos, List<SpawnCellPositionModel> spawnCellPositionModels)
        {
            // A position counts as a spawn cell when any model matches both its column and its
            // row.
            return (spawnCellPositionModels.Find(m => m.columm == cellPos.Column && m.row == cellPos.Row) != null);
        }

        public void OnEnable()
        {
            // When this object's own active flag is off, nothing is subscribed and no marker is
            // shown.
            if (!this.gameObject.activeSelf)
            {
                return;
            }

            // These three subscriptions are removed one for one in OnDisable; without that,
            // repeated enable and disable cycles would stack duplicate handlers on the grid.
            grid.OnTouch+= OnCellPosTouch;
            grid.HoveredOver += OnCellPosHoveredOver;
            grid.HoveredOut += OnCellPosHoveredOut;

            // Shows the markers that MakeMarkers created while they were hidden.
            ActivateMarkers();
        }

        public void ActivateMarkers()
        {
            foreach (var p in generatorCellPosMarkers)
            {
                NGUITools.SetActive(p.Value, true);
            }

            foreach (var p in catchCellPosMarkers)
            {
                NGUITools.SetActive(p.Value, true);
            }

            foreach (var p in spawnCellPosMarkers)
            {
                NGUITools.SetActive(p.Value, true);
            }
        }

        void OnDisable()
        {
            // Hides the hover window and every marker, so the grid shows no editor overlay while
            // the panel is off.
            grid.OnTouch -= OnCellPosTouch;
            grid.HoveredOver -= OnCellPosHoveredOver;
            grid.HoveredOut -= OnCellPosHoveredOut;

            if (generatorSettingsHoverWindow.gameObject.activeSelf)
            {
                generatorSettingsHoverWindow.Hide();
            }

            foreach (var p in generatorCellPosMarkers)
            {
                // Unity's overloaded comparison treats a destroyed object as null, so markers
                // destroyed elsewhere are skipped rather than passed to SetActive.
                if (p.Value != null)
                {
                    NGUITools.SetActive(p.Value, false);
                }
            }

            foreach (var p in catchCellPosMarkers)
            {
                if (p.Value != null)
                {
                    NGUITools.SetActive(p.Value, false);
                }
            }

            foreach (var p in spawnCellPosMarkers)
            {
                if (p.Value != null)
                {
                    NGUITools.SetActive(p.Value, false);
                }
            }
        }

        /// <summary>
        /// A touch toggles membership of the touched cell in each set whose select toggle is on: a
        /// missing cell is added with an active marker, and a present cell is removed and its
        /// marker destroyed. The three toggles are checked independently, so with several on, one
        /// touch can change several sets.
        /// </summary>
        void OnCellPosTouch(CellPositionLayout cellPos)
        {
            if (selectGeneratorCellPositions.value)
            {
                if (!GeneratorCellPositions.Contains(cellPos))
                {
                    GeneratorCellPositions.Add(cellPos);

                    var GO = NGUITools.AddChild(cellPos.gameObject, generatorCellPosMarkerPrefab);
                    Transform tr = GO.transform;
                    tr.position = cellPos.transform.position;
                    generatorCellPosMarkers.Add(cellPos, GO.gameObject);

                    NGUITools.SetActive(GO.gameObject, true);
                    // Creates an empty-chance entry carrying the cell's sector ids; if the cell
                    // lies outside the settings array, AddGeneratorSettings only logs an error.
                    _genSettings.AddGeneratorSettings(cellPos.Column, cellPos.Row, cellPos.SectorIDs);

                    // -2 is NGUI's touch id for the right mouse button, so a right click on a new
                    // generator also opens its settings popup.
                    if (UICamera.currentTouchID == -2)
                    {
                        OpenSingleGeneratorSettingsPopup(cellPos);
                    }
                }
                else
                {
                    // On an existing generator, a right click opens its settings instead of
                    // removing it; any other touch removes it.
                    if (UICamera.currentTouchID == -2)
                    {
                        OpenSingleGeneratorSettingsPopup(cellPos);
                    }
                    else
                    {
                        // The hover window may be showing this cell's settings, so it is hidden
                        // before the entry is removed.
                        if (generatorSettingsHoverWindow.gameObject.activeSelf)
                        {
                            generatorSettingsHoverWindow.Hide();
                        }

                        GeneratorCellPositions.Remove(cellPos);
                        Destroy(generatorCellPosMarkers[cellPos]);
                        generatorCellPosMarkers.Remove(cellPos);
                        // Clearing the array slot also drops the generator from
                        // AllGeneratorSettings and from the order that GetChances and SetChances
                        // rely on.
                        _genSettings.RemoveGeneratorSettings(cellPos.Column, cellPos.Row);
                    }
                }
            }

            // Catch and spawn selections only change their lists and markers; GenerationSettings
            // is not touched.
            if (selectCatchCellPositions.value)
            {
                if (!CatchCellPositions.Contains(cellPos))
                {
                    CatchCellPositions.Add(cellPos);

                    var GO = NGUITools.AddChild(cellPos.gameObject, catchCellPosMarkerPrefab);
                    Transform tr = GO.transform;
                    tr.position = cellPos.transform.position;
                    catchCellPosMarkers.Add(cellPos, GO.gameObject);

                    NGUITools.SetActive(GO.gameObject, true);
                }
                else
                {
                    CatchCellPositions.Remove(cellPos);
                    Destroy(catchCellPosMarkers[cellPos]);
                    catchCellPosMarkers.Remove(cellPos);
                }
            }

            if (selectSpawnCellPositions.value)
            {
                if (!SpawnCellPositions.Contains(cellPos))
                {
                    SpawnCellPositions.Add(cellPos);

                    var GO = NGUITools.AddChild(cellPos.gameObject, spawnCellPosMarkerPrefab);
                    Transform tr = GO.transform;
                    tr.position = cellPos.transform.position;
                    spawnCellPosMarkers.Add(cellPos, GO.gameObject);

                    NGUITools.SetActive(GO.gameObject, true);
                }
                else
                {
                    SpawnCellPositions.Remove(cellPos);
                    Destroy(spawnCellPosMarkers[cellPos]);
                    spawnCellPosMarkers.Remove(cellPos);
                }
            }
        }

        private void OpenSingleGeneratorSettingsPopup(CellPositionLayout cellPos)
        {
            // Passes the cell's gravity direction along with its column and row; as with the other
            // popup, a popup of another type makes the cast give null.
            Singleton<PopupManager>.Instance.OpenPopup(singleGeneratorSettingsPopupName, (p) =>
            {
                (p as SingleGeneratorSettingsPopup).Setup(genSettings, cellPos.Column, cellPos.Row, allowedViews, cellPos.GravityDir);
            });
        }

        void OnCellPosHoveredOver(CellPositionLayout cellPos)
        {
            // Hover details are shown only in generator select mode, and only for cells already
            // chosen as generators.
            if (!selectGeneratorCellPositions.value)
            {
                return;
            }


            if (GeneratorCellPositions.Contains(cellPos))
            {
                Vector3 popupPos = cellPos.transform.position;
                // Shifts the anchor half the widget width along the cell's local negative x;
                // TransformVector applies the cell's scale and rotation, so a 100 wide widget
                // moves 50 local units.
                popupPos -= cellPos.transform.TransformVector(new Vector3(cellPos.widget.width * 0.5f, 0));
                generatorSettingsHoverWindow.Show(popupPos, genSettings.GetSettings(cellPos.Column, cellPos.Row));
            }
        }


        void OnCellPosHoveredOut(CellPositionLayout cellPos)
        {
            // Hides on every hover-out, whatever the select mode.
            if (generatorSettingsHoverWindow.gameObject.activeSelf)
            {
                generatorSettingsHoverWindow.Hide();
            }
        }
    }

    /// <summary>
    /// Holds a generator entry for each grid cell that has one, together with limits shared across
    /// all generators.
    /// </summary>
    public class GenerationSettings
    {
        public const int DO_NOT_CHANGE_VALUE = int.MinValue;
        private const int MAX_COLORS = 7;
        public enum Color
        {
            Red,
            Blue,
            Green,
            Cyan,
            Yellow,
            Purple,
            Black
        }

        /// <summary>
        /// Filled from the level's MaxSameInColumn by the level constructor.
        /// </summary>
        public int maxSameInARow;

        public bool limitTargetsGeneration;

        /// <summary>
        /// Keyed by block view and shared by every generator; when several rules name the same
        /// view, the last one read sets the value.
        /// </summary>
        public Dictionary<string, int> MaxOnGrid;

        /// <summary>
        /// Indexed [column, row]; a null slot means that cell has no generator.
        /// </summary>
        private SingleGeneratorSettings[,] generatorSettings;

        /// <summary>
        /// An empty 0 by 0 grid makes every loop run zero times and every lookup fall outside the
        /// bounds. MaxOnGrid starts empty, as with a level.
        /// </summary>
        public GenerationSettings() { generatorSettings = new SingleGeneratorSettings[0, 0]; MaxOnGrid = new Dictionary<string, int>(); }

        /// <summary>
        /// Sizes the array to the level grid, then walks every cell stack. For each block generator
        /// cell it reads the rules, keeps only layer 1 rules, and maps each rule's first block
        /// through BlockBank to a view, recording the rule's chance for that generator and its
        /// MaxOnGrid for the view. Raw chances are scaled at the end.
        /// </summary>
        public GenerationSettings(InGameModel inGame)
        {
            Resize(inGame.GridWidth, inGame.GridHeight);
            MaxOnGrid = new Dictionary<string, int>();

            // ToDictionary throws ArgumentException if BlockBank has two blocks with the same Id.
            var blockBankDict = inGame.BlockBank.ToDictionary(blockModel => blockModel.Id, blockModel => blockModel);
            foreach (var gridPos in inGame.CellPositionModels)
            {
                foreach (var cellId in gridPos.CellStack)
                {
                    var cell = inGame.GetModelById<CellModel>(cellId);
                    var blockGenCell = cell as BlockGeneratorCellModel;
                    if (blockGenCell != null)
                    {
                        var probs = new Dictionary<string, float>();
                        foreach (var ruleId in blockGenCell.GenerationRules)
                        {
                            // A rule id of -1 is skipped without a lookup.
                            if (ruleId == -1)
                            {
                                continue;
                            }
                            var rule = inGame.GetModelById<Assets.scripts.inGame.blockGenerator.GenerationRulesModel>(ruleId);
                            if (rule.LayerId != 1)
                            {
                                continue;
                            }

                            BlockModel block;
                            // Only the rule's first block is used; a block id absent from
                            // BlockBank drops the rule for this generator.
                            if (blockBankDict.TryGetValue(rule.Blocks[0], out block))
                            {
                                probs[block.View] = rule.Chance;
                                MaxOnGrid[block.View] = rule.MaxOnGrid;
                            }
                        }
                        // A stack with two generator cells leaves only the last one's settings at
                        // this position.
                        generatorSettings[gridPos.Column, gridPos.Row]
                            = new SingleGeneratorSettings(gridPos.Column, gridPos.Row, probs, blockGenCell.SectorList);
                    }
                }
            }
            // Scales each generator's chances to sum to one; raw chances of 2 and 6 become 0.25
            // and 0.75.
            Normalize();
            maxSameInARow = inGame.MaxSameInColumn;
            limitTargetsGeneration = inGame.LimitTargetGeneration;
        }

        /// <summary>
        /// Lists generators column by column, then by row within a column, so (0, 1) comes before
        /// (1, 0); GetChances and SetChances index by this order.
        /// </summary>
        public List<SingleGeneratorSettings> AllGeneratorSettings
        {
            get
            {
                var result = new List<SingleGeneratorSettings>();

                for (int c = 0; c < generatorSettings.GetLength(0); c++)
                {
                    for (int r = 0; r < generatorSettings.GetLength(1); r++)
                    {
                        if (generatorSettings[c, r] != null)
                        {
                            result.Add(generatorSettings[c, r]);
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Collects the union of view keys over all generators, counting views whose chance is
        /// zero, with no duplicates.
        /// </summary>
        public List<string> GeneratedViews
        {
            get
            {
                var generatedViews = new HashSet<string>();

                if (generatorSettings != null)
                {
                    for (int c = 0; c < generatorSettings.GetLength(0); c++)
                    {
                        for (int r = 0; r < generatorSettings.GetLength(1); r++)
                        {
                            if (generatorSettings[c, r] == null)
                            {
                                continue;
                            }

                            foreach (var k in generatorSettings[c, r].probs.Keys)
                            {
                                generatedViews.Add(k);
                            }
                        }
                    }
                }

                return generatedViews.ToList();
            }

            // Keeps in each generator only the views found in value. Views in value that a
            // generator lacks are not added, and the kept chances are not rescaled, so they may
            // sum to less than one until Normalize runs.
            set
            {
                for (int c = 0; c < generatorSettings.GetLength(0); c++)
                {
                    for (int r = 0; r < generatorSettings.GetLength(1); r++)
                    {
                        if (generatorSettings[c, r] == null)
                        {
                            continue;
                        }
                        var newProbs = new Dictionary<string, float>();
                        foreach (var k in generatorSettings[c, r].probs.Keys)
                        {
                            if (value.Contains(k))
                            {
                                newProbs[k] = generatorSettings[c, r].probs[k];
                            }
                        }

                        generatorSettings[c, r].probs = newProbs;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any existing entry at the cell with one holding no chances; an out-of-range
        /// cell shows an error toast for 4 seconds and changes nothing.
        /// </summary>
        public void AddGeneratorSettings(int c, int r, List<int> sectors)
        {
            if (c < 0 || r < 0 || c >= generatorSettings.GetLength(0) || r >= generatorSettings.GetLength(1))
            {
                Toast.LogWithConsole("Index out of range c:" + c + " r: " + r, Toast.LogLevel.Error, 4.0f);
                return;
            }
            generatorSettings[c, r] = new SingleGeneratorSettings(c, r, new Dictionary<string, float>(), sectors);
        }

        public void RemoveGeneratorSettings(int c, int r)
        {
            if (c < 0 || r < 0 || c >= generatorSettings.GetLength(0) || r >= generatorSettings.GetLength(1))
            {
                Toast.LogWithConsole("Index out of range c:" + c + " r: " + r, Toast.LogLevel.Error, 4.0f);
                return;
            }
            generatorSettings[c, r] = null;
        }

        public void Resize(int width, int height)
        {
            // Drops every existing entry; the new array starts with all slots null.
            generatorSettings = new SingleGeneratorSettings[width, height];
        }

        public SingleGeneratorSettings GetSettings(int c, int r)
        {
            // Returns null both for a cell outside the array and for a cell with no generator.
            if (c < 0 || r < 0 || c >= generatorSettings.GetLength(0) || r >= generatorSettings.GetLength(1))
            {
                return null;
            }
            return generatorSettings[c, r];
        }

        /// <summary>
        /// Unlike GeneratedViews, a view counts only when some generator gives it a chance above
        /// zero.
        /// </summary>
        public bool IsGenerate(string view)
        {
            for (int c = 0; c < generatorSettings.GetLength(0); c++)
            {
                for (int r = 0; r < generatorSettings.GetLength(1); r++)
                {
                    if (generatorSettings[c, r] == null)
                    {
                        continue;
                    }

                    if (generatorSettings[c, r].probs.ContainsKey(view) && generatorSettings[c, r].probs[view] > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gives every generator an equal share of every view generated anywhere, overwriting its
        /// chances; with 4 views in total, each generator gets 0.25 for each, even for views it
        /// lacked before. With no views at all, nothing changes.
        /// </summary>
        public void RecountChances()
        {
            var generatedViews = GeneratedViews;
            if (generatedViews.Count == 0)
            {
                return;
            }
            for (int c = 0; c < generatorSettings.GetLength(0); c++)
            {
                for (int r = 0; r < generatorSettings.GetLength(1); r++)
                {
                    if (generatorSettings[c, r] == null)
                    {
                        continue;
                    }

                    generatorSettings[c,r].probs.Clear();

                    foreach(var view in generatedViews)
                    {
                        generatorSettings[c, r].probs[view] = 1f / generatedViews.Count;
                    }
                }
            }
        }

        /// <summary>
        /// Returns one value per generator, in AllGeneratorSettings order, with 0 where a generator
        /// lacks the view, so the list lines up with SetChances.
        /// </summary>
        public List<float> GetChances(string v)
        {
            var probs = new List<float>();

            for (int c = 0; c < generatorSettings.GetLength(0); c++)
            {
                for (int r = 0; r < generatorSettings.GetLength(1); r++)
                {
                    if (generatorSettings[c, r] == null)
                    {
                        continue;
                    }

                    if (generatorSettings[c, r].probs.ContainsKey(v))
                    {
                        probs.Add(generatorSettings[c, r].probs[v]);
                    }
                    else
                    {
                        probs.Add(0);
                    }
                }
            }
            return probs;
        }

        /// <summary>
        /// Takes one value per generator in the order of AllGeneratorSettings, as GetChances gives
        /// them.
        /// </summary>
        public void SetChances(string view, List<float> values)
        {
            var all = AllGeneratorSettings;
            // When the counts differ, the extra items on either side are ignored; the written
            // chances are not rescaled.
            for (int i = 0; i < all.Count && i < values.Count; i++)
            {
                all[i].probs[view] = values[i];
            }
        }

        public int GetMaxOnGrid(string v)
        {
            if (MaxOnGrid.ContainsKey(v))
            {
                return MaxOnGrid[v];
            }
            else
            {
                // -1 means no limit is recorded for this view.
                return -1;
            }
        }

        /// <summary>
        /// Inserts or overwrites the limit for the view.
        /// </summary>
        public void SetMaxOnGrid(string view, int value)
        {
            if (MaxOnGrid.ContainsKey(view))
            {
                MaxOnGrid[view] = value;
            }
            else
            {
                MaxOnGrid.Add(view, value);
            }
        }

        /// <summary>
        /// Divides each generator's chances by their sum. A generator whose sum is zero or below,
        /// including one with no chances, is left unchanged.
        /// </summary>
        public void Normalize()
        {
            for (int c = 0; c < generatorSettings.GetLength(0); c++)
            {
                for (int r = 0; r < generatorSettings.GetLength(1); r++)
                {
                    if (generatorSettings[c, r] == null)
                    {
                        continue;
                    }
                    float sum = 0;
                    foreach (var p in generatorSettings[c, r].probs)
                    {
                        sum += p.Value;
                    }

                    if (sum > 0)
                    {
                        var keys = generatorSettings[c, r].probs.Keys.ToList(); // so Enumerator is not corrupted
                        foreach (var k in keys)
                        {
                            generatorSettings[c, r].probs[k] /= sum;
                        }
                    }
                }
            }
        }
    }

    public class GridResetWidget : MonoBehaviour
    {
        [SerializeField]
        UIInput widthInput;
        [SerializeField]
        UIInput heightInput;
        [SerializeField]
        InGameEditorFacade editor;

        public void _OnResetBtnClick()
        {
            int w, h;

            // Resets only when both inputs parse as integers of at least 2; "8" and "10" load an
            // empty 8 by 10 level, while "1" or "abc" leaves the level untouched.
            if (
                int.TryParse(widthInput.value, out w) &&
                int.TryParse(heightInput.value, out h) &&
                w >= 2 &&
                h >= 2
            )
            {
                editor.LoadEmptyInGame(w, h);
            }
        }
    }
}
