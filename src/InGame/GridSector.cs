/*
 * Groups a set of cell positions into one sector, giving each a local column and row slot within
 * their global bounding box. The constructor builds the slot array and the unlocked list.
 * ActivateSector then gives every position its local coordinates and subscribes to its lock
 * changes. Most queries here, such as neighbours, strips, chains, gravity links and helper arrays,
 * read those local coordinates, so they expect an active sector. Lock events keep the unlocked
 * list current and raise AllCellPositionsUnlocked when an unlock leaves none locked.
 */
using Assets.Modules.utils.singletone;
using Assets.modules.Sounds;
using Assets.scripts.inGame;
using Assets.Scripts.inGame.grid;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace InGame
{
    public class GridSector
    {
        public const int MAX_WIDTH = 12;
        public const int MAX_HEIGHT = 9;

        /// <summary>
        /// Raised from the lock handler when an unlock brings the unlocked count up to the total.
        /// Locking never raises it.
        /// </summary>
        public event Action AllCellPositionsUnlocked;

        public int sectorID;

        public int width;
        public int height;

        public Rect sectorRect;
        public Vector2 sectorCenter;

        /// <summary>
        /// Holds the positions not locked right now. Its count is compared with
        /// allCellPositionList's, so it must not gain duplicates.
        /// </summary>
        public List<CellPosition> unlockedCellPositionList;
        public List<CellPosition> allCellPositionList;

        /// <summary>
        /// Indexed [local column, local row], where slot (0,0) is global (minCol, minRow). A slot
        /// stays null where the bounding box has no position.
        /// </summary>
        private CellPosition[,] cellPositions;
        /// <summary>
        /// Built once in the constructor for constant-time ContainsCellPosition. Later changes to
        /// allCellPositionList do not reach it.
        /// </summary>
        private HashSet<CellPosition> allCellPositionHashSet;

        /// <summary>
        /// Global bounds of the sector, inclusive at both ends, filled by InitArray.
        /// </summary>
        private int minCol;
        private int maxCol;
        private int minRow;
        private int maxRow;

        /// <summary>
        /// Makes ActivateSector and DeactiveSector idempotent, so the lock handler is subscribed at
        /// most once. A second subscription would run it twice per change and add a position to the
        /// unlocked list twice.
        /// </summary>
        private bool isActive;
        
        /// <summary>
        /// Orthogonal offsets as (column, row) pairs read at the same index: (0,1), (1,0), (0,-1),
        /// (-1,0).
        /// </summary>
        public static readonly int[] colsDirectionsOrthogonal = new int[] { 0, 1, 0, -1 };

        public static readonly int[] rowsDirectionsOrthogonal = new int[] { 1, 0, -1, 0 };

        /// <summary>
        /// The eight surrounding offsets, paired by index with rowsDirections. Together they cover
        /// every mix of -1, 0 and +1 except (0,0).
        /// </summary>
        public static readonly int[] colsDirections = new int[] { -1, -1, +0, -1, +1, +0, +1, +1 };

        public static readonly int[] rowsDirections = new int[] { -1, +0, -1, +1, -1, +1, +0, +1 };

        /// <summary>
        /// Shared result buffer for both eight-neighbour queries. Only the first amount entries are
        /// valid, and the next call overwrites them, so callers must finish reading before asking
        /// again.
        /// </summary>
        private CellPosition[] neighboursHelperArray = new CellPosition[8];

        /// <summary>
        /// Same role as neighboursHelperArray for the two orthogonal queries, sized for four.
        /// </summary>
        private CellPosition[] orthogonalNeighbourHelperArray = new CellPosition[4];

        /// <summary>
        /// Lazy caches for the two properties below; each is filled on first read and never
        /// cleared.
        /// </summary>
        private List<CellPosition> _finalCellPositions;

        private List<CellPosition> _startCellPositions;

        /// <summary>
        /// Works out the fall link of every position and keeps those that fall into nothing. A
        /// position falls toward a neighbour when that neighbour, looking one step along its own
        /// search direction, finds this position; fallDir and cpFallTo are then set. The result
        /// rests on local coordinates, so read it only while the sector is active.
        /// </summary>
        public List<CellPosition> finalCellPositions
        {
            get
            {
                if (_finalCellPositions == null)
                {
                    var list = allCellPositionList;
                    _finalCellPositions = new List<CellPosition>();

                    for(int i = 0; i < list.Count; i++)
                    {
                        bool isFinal = true;

                        for (int j = 0; j < InGameGrid.gravityToFallDir.Length; j++)
                        {
                            // Candidate target one fall offset away. Out-of-range offsets and
                            // empty slots give null, and that direction is skipped.
                            var fallDirData = GetCellPositionForced(list[i].currentSectorLocalCol + InGameGrid.gravityToFallDir[j].x, list[i].currentSectorLocalRow + InGameGrid.gravityToFallDir[j].y);

                            if (fallDirData == null)
                            {
                                continue; 
                            }

                            // The candidate's feeder is the slot one step along the candidate's
                            // own search direction. Only when that feeder is this position does
                            // this position fall into the candidate.
                            var feed = GetCellPositionForced(fallDirData.currentSectorLocalCol + InGameGrid.gravityToSearchDir[fallDirData.gravityDir].x, fallDirData.currentSectorLocalRow + InGameGrid.gravityToSearchDir[fallDirData.gravityDir].y);
                            if (feed != null && feed.currentSectorLocalCol == list[i].currentSectorLocalCol && feed.currentSectorLocalRow == list[i].currentSectorLocalRow)
                            {
                                list[i].fallDir = fallDirData.gravityDir;
                                list[i].cpFallTo = fallDirData;
                                isFinal = false;

                                // A target holding a cell ends the search. A cellless target lets
                                // it go on, and a later match overwrites fallDir and cpFallTo, so
                                // the first match with a cell, or else the last match, wins.
                                if (fallDirData.cell != null)
                                    break;
                            }
                        }

                        // Positions with no matching target end a fall chain and are the ones
                        // kept.
                        if (isFinal) 
                        {
                            _finalCellPositions.Add(list[i]);
                        }
                    }
                }

                return _finalCellPositions;
            }
        }

        /// <summary>
        /// Keeps the positions that have a cell but whose feeder slot, one step along their own
        /// search direction, is missing or has no cell. Every other position records its feeder,
        /// possibly null, in cpFallFrom. Like finalCellPositions, it is computed once from local
        /// coordinates.
        /// </summary>
        public List<CellPosition> startCellPositions
        {
            get
            {
                if (_startCellPositions == null)
                {
                    var list = allCellPositionList;
                    _startCellPositions = new List<CellPosition>();

                    
                    for(int i = 0; i < list.Count; i++)
                    {
                        var feed = GetCellPositionForced(list[i].currentSectorLocalCol + InGameGrid.gravityToSearchDir[list[i].gravityDir].x, list[i].currentSectorLocalRow + InGameGrid.gravityToSearchDir[list[i].gravityDir].y);
                        if ((feed == null || feed.cell == null) && (list[i] != null && list[i].cell != null))
                        {
                            _startCellPositions.Add(list[i]);
                            continue;
                        }
                        
                        list[i].cpFallFrom = feed;
                    }
                }

                return _startCellPositions;
            }
        }

        public bool IsAllCellPositionsUnlocked
        {
            get
            {
                return unlockedCellPositionList.Count == allCellPositionList.Count;
            }
        }

        /// <summary>
        /// Scans columns from the left and returns the lowest-row position in the first column that
        /// has any, or null when every slot is empty. Example: if column 0 is empty and column 1
        /// holds rows 3 and 5, it returns row 3.
        /// </summary>
        public CellPosition SomeLeftCellPosition
        {
            get
            {
                for (int c = 0; c < width; c++)
                {
                    for (int r = 0; r < height; r++)
                    {
                        if (cellPositions[c, r] != null)
                        {
                            return cellPositions[c, r];
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Mirror of SomeLeftCellPosition, scanning columns from the right; rows are still scanned
        /// from 0 upward.
        /// </summary>
        public CellPosition SomeRightCellPosition
        {
            get
            {
                for (int c = width - 1; c >= 0; c--)
                {
                    for (int r = 0; r < height; r++)
                    {
                        if (cellPositions[c, r] != null)
                        {
                            return cellPositions[c, r];
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// The list is stored by reference as allCellPositionList, not copied. InitArray must run
        /// before anything reads width, height or the slot array.
        /// </summary>
        public GridSector(int sectorID, List<CellPosition> cellPositions)
        {
            this.sectorID = sectorID;
            this.allCellPositionList = cellPositions;

            InitArray();

            this.unlockedCellPositionList = new List<CellPosition>();
            // Starts with the positions unlocked at construction; later lock events keep it in
            // step with the IsLock state.
            foreach (var cp in cellPositions)
            {
                if (!cp.IsLock)
                    unlockedCellPositionList.Add(cp);
            }

            allCellPositionHashSet = new HashSet<CellPosition>(allCellPositionList);
        }

        /// <summary>
        /// Caches the world-space bounds of the renderers under the sector's positions, and the
        /// center of those bounds. Nothing else refreshes it, so call it again if the positions
        /// move.
        /// </summary>
        public void CalcAndCacheRect()
        {
            sectorRect = CalculateSectorRect();
            sectorCenter = sectorRect.center;
        }

        public void ActivateSector()
        {
            if (isActive)
            {
                DebugConsole.Log("Sector is already active, " + sectorID);
                return;
            }

            for (int r = 0; r < height; r++)
            {
                for (int c = 0; c < width; c++)
                {
                    // Every slot is dereferenced here, so activation expects the bounding box to
                    // be filled with positions.
                    cellPositions[c, r].lockChangeEvent += OnCellPosLockChanged;

                    // The local coordinates set here are what the neighbour, strip, chain and
                    // helper-array queries index by.
                    cellPositions[c, r].SetCurrentSectorCoordinates(c, r, width);
                    cellPositions[c, r].isInActiveSector = true;
                }
            }

            isActive = true;
        }

        public void DeactiveSector()
        {
            if (!isActive)
            {
                DebugConsole.Log("Sector is already inactive, " + sectorID);
                return;
            }

            for (int r = 0; r < height; r++)
            {
                for (int c = 0; c < width; c++)
                {
                    // Unsubscribing stops a deactivated sector from editing its unlocked list, and
                    // each position's local coordinates are reset to -1.
                    cellPositions[c, r].lockChangeEvent -= OnCellPosLockChanged;

                    cellPositions[c, r].SetCurrentSectorCoordinates(-1, -1, width);
                    cellPositions[c, r].isInActiveSector = false;
                }
            }

            isActive = false;
        }

        public CellPosition this[int column, int row]
        {
            get
            {
                // Returns null for out-of-range coordinates, empty slots and locked positions.
                // GetCellPositionForced below drops only the lock test.
                var cp = GetCellPosition(column, row);

                return cp == null || cp.IsLock ? null : cp;
            }
        }

        public CellPosition GetCellPositionForced(int column, int row)
        {
            var cp = GetCellPosition(column, row);

            return cp;
        }

        /// <summary>
        /// Global to local: subtracts the sector minimum, and returns -1 outside the inclusive
        /// bounds. Example: with minCol 4 and maxCol 9, column 6 becomes 2 and column 10 becomes
        /// -1.
        /// </summary>
        public int ConvertToLocalCol(int col)
        {
            if (col < minCol || col > maxCol)
            {
                return -1;
            }

            return col - minCol;
        }

        public int ConvertToLocalRow(int row)
        {
            if (row < minRow || row > maxRow)
            {
                return -1;
            }

            return row - minRow;
        }

        /// <summary>
        /// Local to global: valid local columns run from 0 to width - 1. Example: with minCol 4,
        /// local 2 becomes 6, while local -1 or width gives -1.
        /// </summary>
        public int ConvertToGlobalCol(int col)
        {
            if (col < 0 || col >= width)
            {
                return -1;
            }

            return col + minCol;
        }

        public int ConvertToGlobalRow(int row)
        {
            if (row < 0 || row >= height)
            {
                return -1;
            }

            return row + minRow;
        }

        /// <summary>
        /// Deactivates first so no lock handler stays subscribed, then destroys every position's
        /// GameObject. Unity defers the actual destruction to the end of the frame, and the lists
        /// still hold the references.
        /// </summary>
        public void DeinitAndDestroy()
        {
            if (isActive)
            {
                DeactiveSector();
            }

            for (int i = allCellPositionList.Count - 1; i >= 0; i--)
            {
                GameObject.Destroy(allCellPositionList[i].gameObject);
            }
        }

        public bool ContainsCellPosition(CellPosition cellPos)
        {
            return allCellPositionHashSet.Contains(cellPos);
        }

        /// <summary>
        /// Stops at the first match, and an empty list gives false. Each check scans the whole
        /// sector, so the cost is the list length times the sector's position count.
        /// </summary>
        public bool ContainsAnyCell(List<CellModel> cellModels)
        {
            for (int i = cellModels.Count - 1; i >= 0; i--)
            {
                if (ContainsCell(cellModels[i]))
                {
                    return true;
                }
            }

            return false;
        }

        public bool ContainsAnyBlock(List<BlockModel> blockModels)
        {
            for (int i = blockModels.Count - 1; i >= 0; i--)
            {
                if (ContainsBlock(blockModels[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Asks every position, locked ones included, whether it holds the cell model.
        /// </summary>
        public bool ContainsCell(CellModel cellModel)
        {
            for (int i = allCellPositionList.Count - 1; i >= 0; i--)
            {
                if (allCellPositionList[i].ContainsCell(cellModel))
                {
                    return true;
                }
            }

            return false;
        }

        public bool ContainsBlock(BlockModel blockModel)
        {
            for (int i = allCellPositionList.Count - 1; i >= 0; i--)
            {
                if (allCellPositionList[i].ContainsBlock(blockModel))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True as soon as any position, locked or not, reports that it can produce the block.
        /// </summary>
        public bool CanProduceBlock(BlockModel blockModel)
        {
            for (int i = allCellPositionList.Count - 1; i >= 0; i--)
            {
                if (allCellPositionList[i].CanProduceBlock(blockModel))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects every position holding the block, locked ones included, in reverse list order.
        /// An empty list means none does.
        /// </summary>
        public List<CellPosition> FindCellPositionsForced(BlockModel blockModel)
        {
            var positions = new List<CellPosition>();
            for (int i = allCellPositionList.Count - 1; i >= 0; i--)
            {
                if (allCellPositionList[i].ContainsBlock(blockModel))
                {
                    positions.Add(allCellPositionList[i]);
                }
            }

            return positions;
        }

        /// <summary>
        /// Compares bounding boxes in global coordinates with inclusive edges, so sectors that
        /// share one border column overlap. Example: on common rows, columns 0-5 and 5-9 intersect,
        /// while 0-5 and 6-9 do not. Empty slots inside a box still count.
        /// </summary>
        public bool Intersects(GridSector anotherSector)
        {
            if (anotherSector == null) return false;

            bool intersect = false;

            if (minCol <= anotherSector.maxCol && anotherSector.minCol <= maxCol && minRow <= anotherSector.maxRow && anotherSector.minRow <= maxRow)
            {
                intersect = true;
            }

            return intersect;
        }

        /// <summary>
        /// Collects the unlocked positions among the eight around cellPos, in the order of
        /// colsDirections. Example: at local (0,0) of a fully unlocked 3x3 sector, five offsets
        /// fall outside, so amount is 3. The array returned is the shared buffer.
        /// </summary>
        public CellPosition[] GetNeighbourCellPositions(CellPosition cellPos, out int amount)
        {
            // A null position yields zero entries, and the buffer is still returned.
            if (cellPos == null)
            {
                amount = 0;
                return neighboursHelperArray;
            }

            int count = 0;

            int row = cellPos.currentSectorLocalRow;
            int col = cellPos.currentSectorLocalCol;

            for (int i = 0; i < colsDirections.Length; i++)
            {
                int neighbourCol = colsDirections[i] + col;
                int neighbourRow = rowsDirections[i] + row;

                if (neighbourCol < 0 || neighbourCol >= width ||
                    neighbourRow < 0 || neighbourRow >= height) continue;

                // In-range slots are dereferenced without a null test, so this query also expects
                // a filled bounding box.
                var neighbourCP = cellPositions[neighbourCol, neighbourRow];
                if (neighbourCP.IsLock) continue;

                neighboursHelperArray[count] = neighbourCP;

                count++;
            }

            amount = count;

            return neighboursHelperArray;
        }

        /// <summary>
        /// Same walk as above, but locked positions are kept.
        /// </summary>
        public CellPosition[] GetNeighbourCellPositionsForced(CellPosition cellPos, out int amount)
        {
            if (cellPos == null)
            {
                amount = 0;
                return neighboursHelperArray;
            }

            int count = 0;

            int row = cellPos.currentSectorLocalRow;
            int col = cellPos.currentSectorLocalCol;

            for (int i = 0; i < colsDirections.Length; i++)
            {
                int neighbourCol = colsDirections[i] + col;
                int neighbourRow = rowsDirections[i] + row;

                if (neighbourCol < 0 || neighbourCol >= width ||
                    neighbourRow < 0 || neighbourRow >= height) continue;

                var neighbourCP = cellPositions[neighbourCol, neighbourRow];

                neighboursHelperArray[count] = neighbourCP;

                count++;
            }

            amount = count;

            return neighboursHelperArray;
        }

        /// <summary>
        /// Orthogonal version with up to four results. It has no null guard, so cellPos must not be
        /// null. Results follow colsDirectionsOrthogonal: row +1, column +1, row -1, column -1.
        /// </summary>
        public CellPosition[] GetOrthogonalNeighbourCellPositions(CellPosition cellPos, out int amount)
        {
            int count = 0;

            int row = cellPos.currentSectorLocalRow;
            int col = cellPos.currentSectorLocalCol;

            for (int i = 0; i < colsDirectionsOrthogonal.Length; i++)
            {
                int neighbourCol = colsDirectionsOrthogonal[i] + col;
                int neighbourRow = rowsDirectionsOrthogonal[i] + row;

                if (neighbourCol < 0 || neighbourCol >= width || 
                    neighbourRow < 0 || neighbourRow >= height) continue;

                var neighbourCP = cellPositions[neighbourCol, neighbourRow];
                if (neighbourCP.IsLock) continue;

                orthogonalNeighbourHelperArray[count] = neighbourCP;

                count++;
            }

            amount = count;

            return orthogonalNeighbourHelperArray;
        }

        /// <summary>
        /// Orthogonal walk that keeps locked positions. It shares the four-slot buffer with the
        /// method above.
        /// </summary>
        public CellPosition[] GetOrthogonalNeighbourCellPositionsForced(CellPosition cellPos, out int amount)
        {
            int count = 0;

            int row = cellPos.currentSectorLocalRow;
            int col = cellPos.currentSectorLocalCol;

            for (int i = 0; i < colsDirectionsOrthogonal.Length; i++)
            {
                int neighbourCol = colsDirectionsOrthogonal[i] + col;
                int neighbourRow = rowsDirectionsOrthogonal[i] + row;

                if (neighbourCol < 0 || neighbourCol >= width ||
                    neighbourRow < 0 || neighbourRow >= height) continue;

                var neighbourCP = cellPositions[neighbourCol, neighbourRow];

                orthogonalNeighbourHelperArray[count] = neighbourCP;

                count++;
            }

            amount = count;

            return orthogonalNeighbourHelperArray;
        }

        /// <summary>
        /// True when both positions lie inside the sector and differ by at most one on each axis,
        /// diagonals included. Example: (2,3) and (3,4) give true, and a position paired with
        /// itself also gives true. Lock state is not checked.
        /// </summary>
        public bool IsNeighbours(CellPosition a, CellPosition b)
        {
            var aCol = a.currentSectorLocalCol;
            var aRow = a.currentSectorLocalRow;
            var bCol = b.currentSectorLocalCol;
            var bRow = b.currentSectorLocalRow;
            if (aCol >= 0 && aCol < width && 
                aRow >= 0 && aRow < height &&
                bCol >= 0 && bCol < width &&
                bRow >= 0 && bRow < height &&
                Mathf.Abs(aCol - bCol) <= 1 && 
                Mathf.Abs(aRow - bRow) <= 1)
            {
                return true;
            }

            return false;
        }

        public bool IsOrthogonalNeighbours(CellPosition a, CellPosition b)
        {
            if (a == null || b == null) return false;

            int dcol = a.currentSectorLocalCol - b.currentSectorLocalCol;
            int drow = a.currentSectorLocalRow - b.currentSectorLocalRow;

            // Equal nonzero deltas mean a diagonal. Example: dcol 1, drow 1 gives false, and
            // dcol 0, drow 2 gives false, because the distance must be one.
            if (dcol == drow) return false;
            // A zero product means one delta is zero, so the absolute sum is the size of the other
            // delta. Example: dcol -1 and drow 0 give true.
            if (dcol * drow == 0 && Mathf.Abs(dcol + drow) == 1) return true;

            return false;
        }

        /// <summary>
        /// Both positions need a cell and the source needs a block; otherwise it returns false and
        /// nothing changes. The inner SetBlock(null) runs first and clears the source, and its
        /// return value is what the destination receives, animated over animDuration.
        /// </summary>
        public bool MoveBlock(CellPosition srcCellPos, CellPosition dstCellPos, float? animDuration = default(float?))
        {
            if (srcCellPos == null || dstCellPos == null)
            {
                return false;
            }

            if (srcCellPos.cell == null || dstCellPos.cell == null)
            {
                return false;
            }

            if (srcCellPos.cell.block == null)
            {
                return false;
            }

            dstCellPos.cell.SetBlock(srcCellPos.cell.SetBlock(null), animDuration);
            
            return true;
        }

        /// <summary>
        /// Runs the same checks as MoveBlock. The block is marked collapsing and reassigned to the
        /// destination cell at once with no duration. It is then put back at the source's position,
        /// so TeleportSend on the source's teleportIn can carry it over time and call onPort. The
        /// source's teleportIn is used without a null check.
        /// </summary>
        public bool TeleportBlock(CellPosition srcCellPos, CellPosition dstCellPos, float time, Action<Block> onPort)
        {
            if (srcCellPos == null || dstCellPos == null)
            {
                return false;
            }

            if (srcCellPos.cell == null || dstCellPos.cell == null)
            {
                return false;
            }

            if (srcCellPos.cell.block == null)
            {
                return false;
            }

            Block block = srcCellPos.cell.block;
            block.SetIsCollapsing(true);

            dstCellPos.cell.SetBlock(srcCellPos.cell.SetBlock(null), null);
            block.transform.position = srcCellPos.transform.position;

            var teleport = srcCellPos.teleportIn;
            teleport.TeleportSend(block, time, onPort);

            return true;
        }

        /// <summary>
        /// Both positions need cells, but either block may be absent. cellPos2's SetBlock runs
        /// first with cellPos1's block, and its return value goes to cellPos1; the two calls pass
        /// opposite rightTween values. The sound plays at cellPos1 only for a non-empty event name.
        /// </summary>
        public bool shuffleBlocks(CellPosition cellPos1, CellPosition cellPos2, float? animDuration, string shuffleSoundEvent)
        {
            if (cellPos1 == null || cellPos2 == null)
            {
                return false;
            }

            if (cellPos1.cell == null || cellPos2.cell == null)
            {
                return false;
            }

            cellPos1.cell.SetBlock(cellPos2.cell.SetBlock(cellPos1.cell.block, animDuration, rightTween: true), animDuration, rightTween: false);

            if (!string.IsNullOrEmpty(shuffleSoundEvent))
            {
                AudioManager.Instance.SoundController.Play(shuffleSoundEvent, cellPos1.transform.position);
            }

            return true;
        }

        /// <summary>
        /// Gathers positions in a band stripWidth wide through startCellPos, running along the rows
        /// when isVertical and along the columns otherwise, out to both sector edges.
        /// </summary>
        public List<CellPosition> GetCellPositionInStrip(CellPosition startCellPos, int stripWidth, bool isVertical)
        {
            // Negative and even widths only log a warning, and non-positive widths then return
            // empty. An even width rounds down: 4 gives plusMinus 1, a band of 3.
            if (stripWidth < 0 || stripWidth % 2 != 1)
            {
                Debug.LogWarning(string.Format("bad strip width {0}!", stripWidth));
            }

            var outputList = new List<CellPosition>();

            if (stripWidth <= 0)
            {
                return outputList;
            }

            var hash = new HashSet<CellPosition>();

            int plusMinus = (stripWidth - 1) / 2;
            // Steps needed to reach the farther edge. Example: height 9 and start row 2 give max
            // 7, which reaches row 9 and row -5; both are outside and ignored.
            int max = isVertical ? Mathf.Max(startCellPos.currentSectorLocalRow, height - startCellPos.currentSectorLocalRow) 
                : Mathf.Max(startCellPos.currentSectorLocalCol, width - startCellPos.currentSectorLocalCol);

            for (int i = 0; i <= max; i++)
            {
                for (int d = -plusMinus; d <= plusMinus; d++)
                {
                    // Forward step: any existing position counts, locked or not.
                    var pos = GetCellPositionForced(startCellPos.currentSectorLocalCol + (isVertical ? d : i), startCellPos.currentSectorLocalRow + (isVertical ? i : d));
                    if (pos != null)
                    {
                        hash.Add(pos);
                    }

                    // Backward step: a position counts only if it holds a cell.
                    pos = GetCellPosition(startCellPos.currentSectorLocalCol + (isVertical ? d : -i), startCellPos.currentSectorLocalRow + (isVertical ? -i : d));
                    if (pos != null && pos.cell != null)
                    {
                        hash.Add(pos);
                    }
                }
            }

            // The set drops the positions that both passes reach at i = 0. Output order is the
            // set's enumeration order, not the strip's spatial order.
            outputList.AddRange(hash);

            return outputList;
        }

        /// <summary>
        /// Builds a link chain from every unlocked position holding a block and keeps the longest.
        /// A tie keeps the first found in column-major order. Returns null when no such position
        /// exists.
        /// </summary>
        public List<CellPosition> GetTheLongestPath()
        {
            List<CellPosition> longetsPathPositions = null;

            for (int c = 0; c < width; c++)
            {
                for (int r = 0; r < height; r++)
                {
                    CellPosition cellPos = this[c, r];
                    if (cellPos == null)
                        continue;

                    if (cellPos.cell == null)
                        continue;

                    if (cellPos.cell.block == null)
                        continue;

                    List<CellPosition> chainPositions = tryBuildBlockChain(cellPos);

                    if (chainPositions != null)
                    {
                        if (longetsPathPositions == null)
                        {
                            longetsPathPositions = chainPositions;
                        }
                        else
                        {
                            if (chainPositions.Count > longetsPathPositions.Count)
                            {
                                longetsPathPositions = chainPositions;
                            }
                        }
                    }
                }
            }

            return longetsPathPositions;
        }

        /// <summary>
        /// Writes each position's block link bit and cell lock bit into the caller's arrays at its
        /// local id. An unlocked position without a block gives link 0, and a locked or cellless
        /// one gives lock 15. A null or short array is only logged, and nothing is written to
        /// either. Example: a 12 by 9 sector needs at least 108 entries in each.
        /// </summary>
        public void FillHelperArrays(ref int[] linkBitArray, ref int[] lockBitArray)
        {
            if (linkBitArray == null)
            {
                DebugConsole.Log("linkBitArray is null");
                return;
            }

            if (lockBitArray == null)
            {
                DebugConsole.Log("lockBitArray is null");
                return;
            }

            if (linkBitArray.Length < width * height)
            {
                DebugConsole.Log("linkBitArray is smaller than sector");
                return;
            }

            if (lockBitArray.Length < width * height)
            {
                DebugConsole.Log("lockBitArray is smaller than sector");
                return;
            }
            
            for (int c = 0; c < width; c++)
            {
                for (int r = 0; r < height; r++)
                {
                    // Local ids are assigned during ActivateSector, so run this only on an active
                    // sector.
                    var cellPos = cellPositions[c, r];
                    linkBitArray[cellPos.currentSectorLocalID] = !cellPos.IsLock && cellPos.cell != null && cellPos.cell.block != null ? cellPos.cell.block.linkBit : 0;
                    lockBitArray[cellPos.currentSectorLocalID] = !cellPos.IsLock && cellPos.cell != null                               ? cellPos.cell.LockBit        : 15;
                }
            }
        }

        /// <summary>
        /// Finds the global bounding box of all positions, sizes the slot array to it, and places
        /// each position at its offset from the minimum. Example: columns 3-7 and rows 1-4 give
        /// width 5 and height 4, and global (5,2) lands in slot [2,1].
        /// </summary>
        private void InitArray()
        {
            minCol = Int32.MaxValue;
            maxCol = Int32.MinValue;
            minRow = Int32.MaxValue;
            maxRow = Int32.MinValue;
            
            for (int i = allCellPositionList.Count - 1; i >= 0; i--)
            {
                if (allCellPositionList[i].globalCol < minCol) 
                {
                    minCol = allCellPositionList[i].globalCol;
                }

                if (allCellPositionList[i].globalCol > maxCol)
                {
                    maxCol = allCellPositionList[i].globalCol;
                }

                if (allCellPositionList[i].globalRow < minRow)
                {
                    minRow = allCellPositionList[i].globalRow;
                }

                if (allCellPositionList[i].globalRow > maxRow)
                {
                    maxRow = allCellPositionList[i].globalRow;
                }
            }

            width = maxCol - minCol + 1;
            height = maxRow - minRow + 1;

            cellPositions = new CellPosition[width, height];

            // Runs from the end of the list, so when two positions share coordinates, the earlier
            // one in the list is written last and stays.
            for (int i = allCellPositionList.Count - 1; i >= 0; i--)
            {
                cellPositions[allCellPositionList[i].globalCol - minCol, allCellPositionList[i].globalRow - minRow] = allCellPositionList[i];
            }
        }

        /// <summary>
        /// Bounds-checked raw lookup: lock state is ignored and empty slots come back null.
        /// </summary>
        private CellPosition GetCellPosition(int col, int row)
        {
            if (cellPositions != null && 
                0 <= col && col < cellPositions.GetLength(0) &&
                0 <= row && row < cellPositions.GetLength(1))
            {
                return cellPositions[col, row];
            }

            return null;
        }

        /// <summary>
        /// Keeps the unlocked list in step with lock changes, and raises the event only on an
        /// unlock that leaves the counts equal. Example: with 20 positions and 19 unlocked,
        /// unlocking the last gives 20 of 20 and the event is raised.
        /// </summary>
        private void OnCellPosLockChanged(CellPosition cellPos)
        {
            if (cellPos.IsLock)
            {
                unlockedCellPositionList.Remove(cellPos);
            }
            else
            {
                unlockedCellPositionList.Add(cellPos);

                if (IsAllCellPositionsUnlocked)
                {
                    if (AllCellPositionsUnlocked != null)
                    {
                        AllCellPositionsUnlocked();
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search from startCellPos over unlocked neighbours where both the position
        /// and its block agree to link to the current one. Each position is visited once, so the
        /// search forms a tree rooted at the start.
        /// </summary>
        private List<CellPosition> tryBuildBlockChain(CellPosition startCellPos)
        {
            if (startCellPos == null || startCellPos.cell == null || startCellPos.cell.block == null)
            {
                return new List<CellPosition>();
            }

            var tree = new CellPosTree(startCellPos);
            var treeNode = tree.getRoot();
            var chainStack = new Stack<CellPosTree.CellPosTreeNode>();
            
            chainStack.Push(treeNode);

            var visitedList = new List<CellPosition>();

            visitedList.Add(startCellPos);

            while (chainStack.Count > 0)
            {
                var node = chainStack.Pop();
                var cellPos = node.getContent();

                int amount;
                // The shared buffer is read in full before the next iteration refills it.
                var neighbourCellPositions = GetNeighbourCellPositions(cellPos, out amount);
                for (int i = 0; i < amount; i++)
                {
                    CellPosition neighbour = neighbourCellPositions[i];

                    if (neighbour != null &&
                        neighbour.cell != null &&
                        neighbour.WillLink(cellPos) &&
                        neighbour.cell.block != null &&
                        neighbour.cell.block.willLink(cellPos.cell.block) &&
                        !visitedList.Contains(neighbour)
                        )
                    {
                        var newTreeNode = node.addChild(neighbour);
                        chainStack.Push(newTreeNode);

                        visitedList.Add(neighbour);
                    }
                }
            }

            var longestChainList = new List<CellPosition>();

            // Walks parents from the deepest tree node up to the root, so the list ends with
            // startCellPos. A start with no links gives a one-element list.
            for (var dent = tree.getTheDeepestNode(); dent != null; dent = dent.getParent())
            {
                longestChainList.Add(dent.getContent());
            }
            
            return longestChainList;
        }

        /// <summary>
        /// Union of the world-space bounds of all renderers under the positions, inactive ones
        /// included; zero-size bounds are skipped.
        /// </summary>
        private Rect CalculateSectorRect()
        {
            float minX = Single.MaxValue;
            float maxX = Single.MinValue;
            float minY = Single.MaxValue;
            float maxY = Single.MinValue;

            for (int i = allCellPositionList.Count - 1; i >= 0; i--)
            {
                var renderers = allCellPositionList[i].GetComponentsInChildren<Renderer>(true);

                for(int j = 0; j < renderers.Length; j++)
                {
                    if (renderers[j].bounds.size == Vector3.zero) continue;

                    if (renderers[j].bounds.min.x < minX)
                    {
                        minX = renderers[j].bounds.min.x;
                    }
                    if (renderers[j].bounds.max.x > maxX)
                    {
                        maxX = renderers[j].bounds.max.x;
                    }
                    if (renderers[j].bounds.min.y < minY)
                    {
                        minY = renderers[j].bounds.min.y;
                    }
                    if (renderers[j].bounds.max.y > maxY)
                    {
                        maxY = renderers[j].bounds.max.y;
                    }
                }
            }

            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }
    }
}
