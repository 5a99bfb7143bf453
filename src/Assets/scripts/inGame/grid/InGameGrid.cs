/*
 * Holds a level's grid of cell positions split into sectors, and passes most cell, neighbour and
 * block-movement queries to whichever sector is current. buildGrid waits for the cell and block
 * model banks, runs a GridBuilder, initialises the grid element strategies and then raises
 * BuildComplete. SetSectors activates sector 0; the indexer, the coordinate conversions and the
 * neighbour and move helpers all dereference currentSector, so they need an active sector.
 * GoToNextSector waits until the in-game cycle controller is idle, then switches the sector, moves
 * the camera to it, and re-hides the cells outside the new sector once the focus completes. Shared
 * state includes the global cellPositions array, the flying-block counters, a cache of available
 * cells and the set of currently hidden positions.
 */
namespace Assets.Scripts.inGame.grid {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Assets.Modules.utils.singletone;
    using Assets.modules.Sounds;
    using Assets.modules.utils;
    using Assets.scripts.inGame;
    using Assets.scripts.inGame.InGameCycleController;
    using Assets.scripts.JewelBay.Helpers;
    using UnityEngine;
    using UnityEngine.Serialization;
    using Object = UnityEngine.Object;
    using Assets.Scripts.inGame.gridElement.cells.behaviours;
    using Assets.Scripts.inGame.gridElement.blocks.behaviour;

    public class InGameGrid : MonoBehaviour {
        public const int MAX_WIDTH = 55;
        public const int MAX_HEIGHT = 45;

        public GridOperationsHelper _gridOperationsHelper;

        [FormerlySerializedAs("_bFactory")]
        public BlockFactoryController blockFactory;

        public CellPosition cellPositionPrefab;
        public float cellWidth;
        public float cellHeight;
        public Animator charAnimator;
        public string shuffleSoundEvent;
        public string reverseShuffleSoundEvent;
        public ModelBankProvider _cellModelBankProvider;
        public List<GridElementStrategy> _gridElementStrategies;
        public GridBuilderExtension[] builderExtensions;
        public BaseBlockSetter blockSetter;
        public GameObject nightPrefab;

        [NonSerialized] public bool isBuildComplete = false;
        /// <summary>
        /// Set from Time.realtimeSinceStartup by NotifyOfChange, so it is real time and ignores
        /// Time.timeScale.
        /// </summary>
        [NonSerialized] public float lastChangeTime = 0;
        /// <summary>
        /// globalWidth and globalHeight come from the level in buildGrid; width and height are
        /// copied from the current sector in ActivateSector, so they change on every sector switch.
        /// </summary>
        [NonSerialized] public int globalWidth, globalHeight, width, height;
        [NonSerialized] public InGame.GridSector[] sectors;
        [NonSerialized] public InGame.GridSector currentSector;
        [NonSerialized] public InGame.GridSector nextSector;
        [NonSerialized] public InGame.GridSector prevSector;
        [NonSerialized] public List<CellPosition> globalCellPositionList;
        [NonSerialized] public List<InGame.NonGridCell> nonGridCells = new List<InGame.NonGridCell>();

        public event Action GridChanged;
        public event Action allCellPositionsUnlockedEvent;
        public event Action BuildComplete;
        public event Action GridSectorChanged;
        public event Action GridSectorIsGoingToChange;

        /// <summary>
        /// Counts blocks in flight per BlockModel. It is created only in buildGrid, so
        /// AddFlyingBlock, RemoveFlyingBlock and GetFlyingCount throw NullReferenceException before
        /// a build has started.
        /// </summary>
        private Dictionary<BlockModel, int> flyingBlocksCount;
        /// <summary>
        /// Each of these component properties looks the provider up on every access. The "as" cast
        /// yields null if the registered component is not of the expected type.
        /// </summary>
        public ModelBankProvider _blockModelBankProvider {
            get { return SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider)) as BlockModelBankProvider; }
        }

        public CellFactoryController CellFactory {
            get { return SceneComponentProvider.GetComponent(typeof(CellFactoryController)) as CellFactoryController; }
        }

        protected CellPosition[,] cellPositions;

        private List<CellPosition> availableCells = null;

        /// <summary>
        /// Reports true when no sector is active yet, so checks made before SetSectors pass.
        /// </summary>
        public bool isAllCellPositionsUnlocked {
            get { return currentSector == null ? true : currentSector.IsAllCellPositionsUnlocked; }
        }

        public CellPosition SomeLeftCellPosition {
            get { return currentSector == null ? null : currentSector.SomeLeftCellPosition; }
        }

        public CellPosition SomeRightCellPosition {
            get { return currentSector == null ? null : currentSector.SomeRightCellPosition; }
        }

        public InGameCameraController CameraController {
            get { return SceneComponentProvider.GetComponent(typeof(InGameCameraController)) as InGameCameraController; }
        }

        public InGame.InGameGridCameraController GridCameraController {
            get { return SceneComponentProvider.GetComponent(typeof(InGame.InGameGridCameraController)) as InGame.InGameGridCameraController; }
        }

        public BaseInGameCycleController InGameCycleController {
            get { return SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController; }
        }

        /// <summary>
        /// Creates a zero entry on first use and then increments it, so the first Add for a model
        /// leaves its count at 1.
        /// </summary>
        public void AddFlyingBlock(BlockModel m) {
            if (!flyingBlocksCount.ContainsKey(m)) {
                flyingBlocksCount[m] = 0;
            }

            flyingBlocksCount[m]++;
        }

        /// <summary>
        /// A model that was never added gets a zero entry and is then decremented, so its count
        /// becomes -1. Null models are ignored.
        /// </summary>
        public void RemoveFlyingBlock(BlockModel m) {
            if (m == null) {
                return;
            }

            if (!flyingBlocksCount.ContainsKey(m)) {
                flyingBlocksCount[m] = 0;
            }

            flyingBlocksCount[m]--;
        }

        /// <summary>
        /// Sums the counts of every tracked model whose Id matches, so separate BlockModel
        /// instances that share an Id add up. For example, counts of 2 and 1 under Id 5 give 3.
        /// </summary>
        public int GetFlyingCount(int id) {
            int count = 0;
            foreach (var p in flyingBlocksCount) {
                if (p.Key.Id == id) {
                    count += p.Value;
                }
            }

            return count;
        }

        /// <summary>
        /// Stamps the change time before raising GridChanged, so handlers can already read the new
        /// lastChangeTime.
        /// </summary>
        public void NotifyOfChange() {
            lastChangeTime = Time.realtimeSinceStartup;
            if (this.GridChanged != null) {
                GridChanged();
            }
        }

        /// <summary>
        /// Set in Awake. If more than one grid wakes, the static notifier reaches only the last
        /// one; before any Awake it does nothing.
        /// </summary>
        static InGameGrid gridCached;
        public static void NotifyGridOfChange() {
            if (gridCached != null) {
                gridCached.NotifyOfChange();
            }
        }

        /// <summary>
        /// Activating index 0 here makes the first sector current as soon as the sectors are
        /// assigned. An empty array only logs the out-of-range error.
        /// </summary>
        public void SetSectors(InGame.GridSector[] sectors) {
            this.sectors = sectors;
            ActivateSector(0);
        }

        /// <summary>
        /// Flattens the 2D array into globalCellPositionList in the array's own enumeration order.
        /// Null entries are kept, which is why later loops over the list check for null.
        /// </summary>
        public void SetCellPositions(CellPosition[,] cps) {
            cellPositions = cps;
            globalCellPositionList = new List<CellPosition>(cps.Length);

            foreach (CellPosition cp in cps) {
                globalCellPositionList.Add(cp);
            }
        }

        /// <summary>
        /// Возвращает ячейку (если она активна)
        /// </summary>
        public CellPosition this[int column, int row] {
            // Coordinates are local to the current sector; the result depends on what the sector
            // returns for inactive or out-of-range cells.
            get { return currentSector[column, row]; }
        }

        /// <summary>
        /// Возвращает ячейку (если она определена)
        /// </summary>
        public CellPosition GetCellPositionForced(int column, int row) {
            return currentSector.GetCellPositionForced(column, row);
        }

        /// <summary>
        /// Возвращает глобальную ячейку
        /// </summary>
        public CellPosition GlobalGetCellPositionForced(int column, int row) {
            // The first array dimension is columns and the second is rows. Negative or too-large
            // indices, or a null array, return null instead of throwing.
            if (cellPositions != null && 0 <= column && column < cellPositions.GetLength(0) && 0 <= row && row < cellPositions.GetLength(1)) {
                return cellPositions[column, row];
            } else {
                return null;
            }
        }

        /// <summary>
        /// Конвертирует глобальные координаты в локальные для текущего сектора
        /// </summary>
        public bool ConvertToLocal(int col, int row, out int localCol, out int localRow) {
            localCol = currentSector.ConvertToLocalCol(col);
            localRow = currentSector.ConvertToLocalRow(row);
            // The out values are set even when false is returned. False means the current sector
            // reported a negative local column or row, for instance for a global cell outside it.
            if (localCol < 0 || localRow < 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Конвертирует глобальную колонку в локальную для текущего сектора
        /// </summary>
        public int ConvertToLocalCol(int col) {
            return currentSector.ConvertToLocalCol(col);
        }

        /// <summary>
        /// Конвертирует глобальную строку в локальную для текущего сектора
        /// </summary>
        public int ConvertToLocalRow(int row) {
            return currentSector.ConvertToLocalRow(row);
        }

        /// <summary>
        /// Конвертирует локальные координаты в глобальные для текущего сектора
        /// </summary>
        public bool ConvertToGlobal(int col, int row, out int globalCol, out int globalRow) {
            // Mirrors ConvertToLocal: the out values are always assigned, and a negative result
            // from the sector makes the method return false.
            globalCol = ConvertToGlobalCol(col);
            globalRow = ConvertToGlobalRow(row);
            if (globalCol < 0 || globalRow < 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Конвертирует локальную колонку в глобальную для текущего сектора
        /// </summary>
        public int ConvertToGlobalCol(int col) {
            return currentSector.ConvertToGlobalCol(col);
        }

        /// <summary>
        /// Конвертирует локальную строку в глобальную для текущего сектора
        /// </summary>
        public int ConvertToGlobalRow(int row) {
            return currentSector.ConvertToGlobalRow(row);
        }

        /// <summary>
        /// Возвращает true, если обе клетки есть в одном из секторов
        /// </summary>
        public bool AreCellPositionsInTheSameSector(CellPosition x, CellPosition y) {
            // Checks every sector, not only the current one. The first sector that contains both
            // positions ends the search.
            for (int i = 0; i < sectors.Length; i++) {
                if (sectors[i].ContainsCellPosition(x) && sectors[i].ContainsCellPosition(y)) {
                    return true;
                }
            }

            return false;
        }

        public CellPosition[] GetNeighbourCellPositions(CellPosition cellPos, out int amount) {
            return currentSector.GetNeighbourCellPositions(cellPos, out amount);
        }

        /// <summary>
        /// Возвращает все клетки вокруг (за пределами сектора)
        /// </summary>
        public CellPosition[] GetNaighbourCellPositionsForced(CellPosition cellPos, out int amount) {
            return currentSector.GetNeighbourCellPositionsForced(cellPos, out amount);
        }

        public CellPosition[] GetOrthogonalNeighbourCellPositions(CellPosition cellPos, out int amount) {
            return currentSector.GetOrthogonalNeighbourCellPositions(cellPos, out amount);
        }

        public CellPosition[] GetOrthogonalNeighbourCellPositionsForced(CellPosition cellPos, out int amount) {
            return currentSector.GetOrthogonalNeighbourCellPositionsForced(cellPos, out amount);
        }

        public bool isNaighborCellPositions(CellPosition a, CellPosition b) {
            return currentSector.IsNeighbours(a, b);
        }

        /// <summary>
        /// Проверка, являются ли данные клетки соседними
        /// </summary>
        public bool isOrthogonalNaighborCellPositions(CellPosition a, CellPosition b) {
            return currentSector.IsOrthogonalNeighbours(a, b);
        }

        /// <summary>
        /// Двигает блок в указанном направлении.
        /// </summary>
        public bool moveBlock(CellPosition srcCellPos, CellPosition dstCellPos, float? animDuration = null) {
            return currentSector.MoveBlock(srcCellPos, dstCellPos, animDuration);
        }

        /// <summary>
        /// Переносит блока из указанной клетки grid, в указанное направление.
        /// </summary>
        public bool teleportBlock(CellPosition srcCellPos, CellPosition dstCellPos, float time, Action<Block> onPort) {
            return currentSector.TeleportBlock(srcCellPos, dstCellPos, time, onPort);
        }

        /// <summary>
        /// Двигает блоки в указанном направлении.
        /// </summary>
        public bool shuffleBlocks(CellPosition cellPos1, CellPosition cellPos2, float? animDuration = null, bool reverseShuffle = false) {
            // Only the sound event differs between a normal and a reverse shuffle. The sector
            // receives reverseShuffleSoundEvent when reverseShuffle is true.
            return currentSector.shuffleBlocks(cellPos1, cellPos2, animDuration, reverseShuffle ? reverseShuffleSoundEvent : shuffleSoundEvent);
        }

        public virtual IEnumerator buildGrid(LvlModel lvl) {
            // A new counter dictionary on each build drops any flying counts left from a previous
            // level.
            flyingBlocksCount = new Dictionary<BlockModel, int>();

            isBuildComplete = false;
            ModelBank cellModelBank = _cellModelBankProvider.modelBank;
            BlockModelBank blockModelBank = _blockModelBankProvider.modelBank as BlockModelBank;

            // Polls once per frame until the cell bank exists and the block provider's bank is a
            // BlockModelBank. The grid dimensions are not read until then.
            while (cellModelBank == null || blockModelBank == null) {
                yield return null;
                cellModelBank = _cellModelBankProvider.modelBank;
                blockModelBank = _blockModelBankProvider.modelBank as BlockModelBank;
            }

            globalWidth = lvl.InGame.GridWidth;
            globalHeight = lvl.InGame.GridHeight;

            BlockGeneratorCellStrategy generatorStrategy = null;

            // The assignment inside the condition keeps the first strategy that is a
            // BlockGeneratorCellStrategy. If none matches, the last failed cast leaves
            // generatorStrategy null, and null is passed to the builder.
            foreach (GridElementStrategy strategy in _gridElementStrategies) {
                if ((generatorStrategy = strategy as BlockGeneratorCellStrategy) != null) {
                    break;
                }
            }

            GridBuilder builder = new GridBuilder(this, lvl, cellPositionPrefab, generatorStrategy, this.builderExtensions);

            // The night object is switched on or off to follow the level's night-mode flag, and
            // only if a prefab was assigned.
            if (nightPrefab != null) {
                if (lvl.InGame._NightModeOn) {
                    nightPrefab.SetActive(true);
                } else {
                    nightPrefab.SetActive(false);
                }
            }

            // Strategies are initialised and the build is announced only after this yield returns.
            yield return builder.Build();

            // Strategies already marked inited are skipped, so a rebuild does not initialise them
            // twice.
            foreach (GridElementStrategy strategy in _gridElementStrategies) {
                if (!strategy.inited) {
                    strategy.Init();
                }
            }

            // Runs last, so BuildComplete listeners see an initialised grid.
            BuileCompleteTrigger();
        }

        public virtual void deinit() {
            // Strategies are deinitialised before the sectors are destroyed. The references are
            // then cleared, so sector-based queries throw until a new build calls SetSectors
            // again.
            _gridElementStrategies.ForEach(delegate (GridElementStrategy strategy) { strategy.Deinit(); });

            for (int i = 0; i < sectors.Length; i++) {
                sectors[i].DeinitAndDestroy();
            }

            cellPositions = null;
            sectors = null;
            prevSector = null;
            currentSector = null;
            nextSector = null;
        }

        /// <summary>
        /// Координата Y для строки row.
        /// </summary>
        public float calcRowY(int row) {
            // World Y comes from global cell [0,0] plus whole cell heights. For example, with
            // origin y = 2.0 and cellHeight = 0.5, row 3 gives 2.0 + 1.5 = 3.5. Cell [0,0] must
            // exist.
            CellPosition originCellPos = cellPositions[0, 0];
            return row * cellHeight + originCellPos.transform.position.y;
        }

        /// <summary>
        /// Координата X для столбца column.
        /// </summary>
        public float calcColumnX(int column) {
            CellPosition originCellPos = cellPositions[0, 0];
            return column * cellWidth + originCellPos.transform.position.x;
        }

        /// <summary>
        /// Возвращает самую длинную полосу из блоков.
        /// </summary>
        public List<CellPosition> getTheLongestPath() {
            return currentSector.GetTheLongestPath();
        }

        public List<CellPosition> getCellPositionInStrip(CellPosition startCellPos, int stripWidth, bool isVertical) {
            return currentSector.GetCellPositionInStrip(startCellPos, stripWidth, isVertical);
        }

        /// <summary>
        /// Получение ячеек, в которых есть клетка.
        /// </summary>
        public List<CellPosition> GetAllAvailableCells() {
            // The list is cached. It is rebuilt when it is null, which ActivateSector causes, or
            // when it is empty, so an empty result is recomputed on every call.
            if (availableCells == null || availableCells.Count == 0) {
                List<CellPosition> newAvailableCells = new List<CellPosition>();
                // Walks the current sector's local width and height through the indexer and keeps
                // only positions that hold a cell.
                for (int i = 0; i < this.height; i++) {
                    for (int j = 0; j < this.width; j++) {
                        if (this[j, i] != null && this[j, i].cell != null) {
                            newAvailableCells.Add(this[j, i]);
                        }
                    }
                }

                availableCells = newAvailableCells;
            }

            return availableCells;
        }

        /// <summary>
        /// Перейти к следующему сектору
        /// </summary>
        public void GoToNextSector() {
            // With no next sector, logs the first applicable reason and returns without raising
            // any event.
            if (nextSector == null) {
                if (currentSector == null) {
                    DebugConsole.Log("currentSectorInd not inited", LogType.Error, true);
                } else if (sectors == null) {
                    DebugConsole.Log("Sectors not inited", LogType.Error, true);
                } else if (nextSector == null) {
                    DebugConsole.Log("There is no next sector ind: " + (currentSector.sectorID + 1), LogType.Error, true);
                }
                return;
            }

			// Raised at once, before the wait for the game cycle to settle, so listeners hear of
			// the change ahead of the actual switch.
			if (GridSectorIsGoingToChange != null) {
                GridSectorIsGoingToChange();
            }

            // Only one wait may run at a time; a second request during the wait is logged and
            // dropped.
            if (waitingCoroutine == null) {
                waitingCoroutine = StartCoroutine(WaitWhileSomethingIsHappeningOrCanHappen());
            } else {
                DebugConsole.Log("Switch sector ready awaiting coroutine is not null", LogType.Error, false);
            }
        }

        /// <summary>
        /// Handle of the running wait, cleared by the coroutine itself before it switches sectors.
        /// </summary>
        Coroutine waitingCoroutine;
        IEnumerator WaitWhileSomethingIsHappeningOrCanHappen() {
            AbstractInGameCycleController cc = InGameCycleController;

            // Yields frame by frame until the cycle controller reports that nothing is happening
            // and nothing can happen.
            while (cc.IsSomethingHappening() || cc.CanSomethingHappen) {
                yield return null;
            }

            // The handle is cleared before the switch, so a handler reacting to the switch can
            // request the next sector again.
            waitingCoroutine = null;
            OnReadyToSwtchSector();
        }

        /// <summary>
        /// Walk order for GetCellPositionInRadiusFixed: along the bottom edge, up the right, back
        /// along the top, down the left, then stop.
        /// </summary>
        enum FixedDirection {
            bot, right, top, left, stop
        }
        /// <summary>
        /// Returns only the square ring at Chebyshev distance radius around startCellPos, in
        /// current-sector local coordinates. For radius 1 the walk visits the 8 surrounding cells
        /// and skips the centre; radius 0 yields only the start cell. A cell is kept if it has a
        /// cell object and either a block or evenEmpty.
        /// </summary>
        public List<CellPosition> GetCellPositionInRadiusFixed(CellPosition startCellPos, int radius, bool evenEmpty = false) {
            List<CellPosition> resultCells = new List<CellPosition>();
            if (startCellPos == null) {
                return resultCells;
            }

            if (radius < 0) {
                Debug.LogWarning(string.Format("bad radius {0}!", radius));
                return resultCells;
            }

            // The set removes the one position visited twice: the left-edge walk ends on the
            // corner where the bottom walk began.
            HashSet<CellPosition> allCells = new HashSet<CellPosition>();

            FixedDirection dir = FixedDirection.bot;
            // The column starts one left of the square because the bottom case increments before
            // visiting. For start (4,4) with radius 1, the first visited cell is (3,3).
            int col = startCellPos.currentSectorLocalCol - radius - 1;
            int row = startCellPos.currentSectorLocalRow - radius;

            // A case that turns a corner clamps the coordinate and continues without visiting, so
            // no cell outside the square is read.
            while (dir != FixedDirection.stop) {
                switch (dir) {
                    case FixedDirection.bot:
                        col++;
                        if (col > startCellPos.currentSectorLocalCol + radius) {
                            col = startCellPos.currentSectorLocalCol + radius;
                            dir = FixedDirection.right;
                            continue;
                        }
                        break;

                    case FixedDirection.right:
                        row++;
                        if (row > startCellPos.currentSectorLocalRow + radius) {
                            row = startCellPos.currentSectorLocalRow + radius;
                            dir = FixedDirection.top;
                            continue;
                        }
                        break;

                    case FixedDirection.top:
                        col--;
                        if (col < startCellPos.currentSectorLocalCol - radius) {
                            col = startCellPos.currentSectorLocalCol - radius;
                            dir = FixedDirection.left;
                            continue;
                        }
                        break;

                    case FixedDirection.left:
                        row--;
                        if (row < startCellPos.currentSectorLocalRow - radius) {
                            // No clamp is needed here, since the stop state ends the loop before
                            // another lookup.
                            dir = FixedDirection.stop;
                            continue;
                        }
                        break;
                }

                // Uses the forced lookup so that cells the sector treats as inactive still count.
                CellPosition tmpCellPos = GetCellPositionForced(col, row);
                if (tmpCellPos != null && tmpCellPos.cell != null) {
                    if (tmpCellPos.cell.block != null || evenEmpty) {
                        allCells.Add(tmpCellPos);
                    }
                }
            }

            // The result follows the set's enumeration order, which need not match the walk order.
            resultCells.AddRange(allCells);
            return resultCells;
        }

        /// <summary>
        /// Список ячеек в заданном радиусе
        /// </summary>
        public List<CellPosition> GetCellPositionInRadius(CellPosition startCellPos, int radius, bool evenEmpty = false) {
            // Unlike the Fixed variant, startCellPos is not null-checked and must be non-null.
            List<CellPosition> resultCells = new List<CellPosition>();
            if (radius < 0) {
                Debug.LogWarning(string.Format("bad radius {0}!", radius));
                return resultCells;
            }

            HashSet<CellPosition> allCells = new HashSet<CellPosition>();
            // Scans the full square of side 2*radius+1 in current-sector local coordinates.
            for (int col = startCellPos.currentSectorLocalCol - radius; col <= startCellPos.currentSectorLocalCol + radius; col++) {
                for (int row = startCellPos.currentSectorLocalRow - radius; row <= startCellPos.currentSectorLocalRow + radius; row++) {
                    // Keeps cells whose Manhattan distance is at most radius+1. For radius 1 the
                    // corners have distance 2 and stay, giving all 9 cells. For radius 2 only the
                    // four corners, at distance 4, are dropped, leaving 21 of 25.
                    if (Mathf.Abs(startCellPos.currentSectorLocalCol - col) + Mathf.Abs(startCellPos.currentSectorLocalRow - row) > radius + 1) {
                        continue;
                    }

                    // The centre is included here, subject to the same cell and block filter as
                    // the rest.
                    CellPosition tmpCellPos = GetCellPositionForced(col, row);
                    if (tmpCellPos != null && tmpCellPos.cell != null) {
                        if (tmpCellPos.cell.block != null || evenEmpty) {
                            allCells.Add(tmpCellPos);
                        }
                    }
                }
            }

            resultCells.AddRange(allCells);
			return resultCells;
        }

        /// <summary>
        /// The two four-entry tables are read by the same index. At each index the search vector is
        /// the negation of the fall vector, for example (0,1) against (0,-1) at index 0.
        /// </summary>
        public static IntVector2[] gravityToSearchDir = {
                                                  new IntVector2(0, 1),
                                                  new IntVector2(1, 0),
                                                  new IntVector2(0, -1),
                                                  new IntVector2(-1, 0)
                                              };
        public static IntVector2[] gravityToFallDir = {
                                               new IntVector2(0, -1),
                                               new IntVector2(-1, 0),
                                               new IntVector2(0, 1),
                                               new IntVector2(1, 0)
                                           };

        /// <summary>
        /// Eight entries, read by index alongside gravityToDiagonalFallDir. No lookup into them
        /// appears in this class.
        /// </summary>
        public static IntVector2[] gravityToDiagonalSearchDir = {
                                                          new IntVector2(-1, 1),
                                                          new IntVector2(1,1),
                                                          new IntVector2(1, -1),
                                                          new IntVector2(1, 1),
                                                          new IntVector2(-1, -1),
                                                          new IntVector2(1, -1),
                                                          new IntVector2(-1, 1),
                                                          new IntVector2(-1, -1),
                                                      };
        public static IntVector2[] gravityToDiagonalFallDir = {
                                                       new IntVector2(1, -1),
                                                       new IntVector2(-1, -1),
                                                       new IntVector2(-1,1),
                                                       new IntVector2(-1, -1),
                                                       new IntVector2(1, 1),
                                                       new IntVector2(-1, 1),
                                                       new IntVector2(1, 1),
                                                       new IntVector2(1, -1),
                                                   };

        /// <summary>
        /// Registering in Awake lets other components find the grid through SceneComponentProvider
        /// before Start. It also sets the instance used by the static NotifyGridOfChange.
        /// </summary>
        void Awake() {
            SceneComponentProvider.RegisterComponent(typeof(InGameGrid), this);
            gridCached = this;
        }

        /// <summary>
        /// Switching sectors first unsubscribes from and deactivates the old sector, so only the
        /// current sector's unlock event reaches allCellPositionsUnlockedEvent.
        /// </summary>
        void ActivateSector(int ind) {
            if (ind < 0 || ind >= sectors.Length) {
                DebugConsole.Log("Sector ind out of range: " + ind, LogType.Error, true);
                return;
            }

            if (currentSector != null) {
                currentSector.AllCellPositionsUnlocked -= OnSectorAllCellPositionsUnlocked;
                currentSector.DeactiveSector();
            }

            // Neighbours are set by array index. For example, with 3 sectors and ind 2, prevSector
            // is sectors[1] and nextSector is null.
            prevSector = ind - 1 >= 0 ? sectors[ind - 1] : null;
            currentSector = sectors[ind];
            nextSector = ind + 1 < sectors.Length ? sectors[ind + 1] : null;

            width = currentSector.width;
            height = currentSector.height;
            // Clearing the cache makes GetAllAvailableCells rescan the new sector on its next
            // call.
            availableCells = null;

            // The handler is attached before ActivateSector is called on the sector, so an unlock
            // raised during activation is still relayed.
            currentSector.AllCellPositionsUnlocked += OnSectorAllCellPositionsUnlocked;

            currentSector.ActivateSector();
        }

        /// <summary>
        /// isBuildComplete is set before the views are refreshed and the event is raised. The
        /// global list is walked from the end, and positions without a cell are skipped.
        /// </summary>
        void BuileCompleteTrigger() {
            isBuildComplete = true;
            for (int i = globalCellPositionList.Count - 1; i >= 0; i--) {
                var cp = globalCellPositionList[i];

                if (cp != null && cp.cell != null) {
                    cp.cell.SetCellBlockViews();
                }
            }

            if (BuildComplete != null) {
                BuildComplete();
            }
        }

        /// <summary>
        /// Relays the current sector's unlock event to listeners of the grid.
        /// </summary>
        void OnSectorAllCellPositionsUnlocked() {
            if (allCellPositionsUnlockedEvent != null) {
                allCellPositionsUnlockedEvent();
            }
        }

        /// <summary>
        /// Pauses the game cycle before changing state. This method is reached only from the wait
        /// coroutine, once the cycle is idle.
        /// </summary>
        void OnReadyToSwtchSector() {
            InGameCycleController.pause();

            // Shows the cells hidden for the old sector so that the camera transition can display
            // them. It relies on ExpandVisibility having filled currentlyHidden earlier.
            ShirnkVisibility();

            // Assumes sectorID equals the sector's index in sectors; ActivateSector logs and
            // returns if it is out of range.
            ActivateSector(currentSector.sectorID + 1);

            InGameCameraController camController = CameraController;
            InGame.InGameGridCameraController gridCamController = GridCameraController;

            // The viewport and the camera focus both use the camera's focusDuration and
            // focusCurve.
            gridCamController.ChangeViewPortSmooth(currentSector.sectorRect, camController.focusDuration, camController.focusCurve);

            // When the focus completes, OnFocusedOnNextSector hides the cells outside the new
            // sector and raises GridSectorChanged.
            camController.TryFocusOnSmooth(currentSector.sectorCenter, OnFocusedOnNextSector);

            AudioManager.Instance.SoundController.Play("GridSectorChanged", transform.position);
            // The collapse solver runs right after the switch, without waiting for the camera to
            // finish.
            InGameCycleController.CollapseSolver.SolveCollapse();
        }

        /// <summary>
        /// Runs as the camera focus callback, so GridSectorChanged fires only once the new sector
        /// is in view.
        /// </summary>
        void OnFocusedOnNextSector() {
            ExpandVisibility();

            if (GridSectorChanged != null) {
                GridSectorChanged();
            }
        }

        /// <summary>
        /// Positions hidden by the last ExpandVisibility call; ShirnkVisibility shows them again.
        /// </summary>
        HashSet<CellPosition> currentlyHidden;
        public void ExpandVisibility() {
            if (globalCellPositionList == null || currentSector == null || GridCameraController == null) {
                return;
            }

            // Hidden set = every global position minus the current sector's positions, so cells of
            // other sectors are hidden.
            currentlyHidden = new HashSet<CellPosition>(globalCellPositionList);
            currentlyHidden.ExceptWith(new HashSet<CellPosition>(currentSector.allCellPositionList));

            foreach (var cp in currentlyHidden) {
                if (cp != null) {
                    cp.HideFromCurrentSector();
                }
            }

            // The camera's expand is applied only when the level has more than one sector. The
            // hiding above happens in every case.
            if (sectors.Length > 1) {
                GridCameraController.ExpandVisibility();
            }
        }

        /// <summary>
        /// Shows every previously hidden position again, then shrinks the camera's visibility.
        /// </summary>
        void ShirnkVisibility() {
            foreach (var cp in currentlyHidden) {
                cp.ShowInCurrentSector();
            }

            GridCameraController.ShrinkVisibility();
        }
    }
}
