/*
 * Finds groups of cells whose blocks share link bits, using an iterative depth-first search over
 * flat arrays copied from the sector. A cell's flat ID is row * width + col. The snapshot of link
 * and lock bits is refreshed only when the sector changes or the grid has changed since the last
 * copy. Groups smaller than three count as empty. All results live in reused buffers, so each call
 * overwrites what the previous call returned.
 */
using System.Collections.Generic;
using Assets.scripts.inGame.blockChain;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

namespace InGame
{
	/// <summary>
	/// Holds every found group laid end to end: ccAmounts[k] is the size of group k and
	/// adequateAmounts is the number of groups. Example: groups of 3 and 4 fill cellPositions[0..2]
	/// and [3..6], with ccAmounts {3, 4} and adequateAmounts 2. Copying the struct still shares its
	/// arrays.
	/// </summary>
	public struct CellPosConnectedComponentsCollection
	{
		public CellPosition[] cellPositions;
		public int[] ccAmounts;
		public int adequateAmounts;

		public CellPosConnectedComponentsCollection(int gridWidth, int gridHeight)
		{
			cellPositions = new CellPosition[gridWidth * gridHeight];
			ccAmounts = new int[gridWidth * gridHeight];
			adequateAmounts = 0;
		}
	}

	public class GridConnectedComponentFinder
	{
    private const int MIN_BLOCKS_IN_CONNECTED_COMPONENT = 3;

    private Assets.Scripts.inGame.grid.InGameGrid grid;

    /// <summary>
    /// lastSector and lastGetGridStateTime decide whether the linkBits and lockBits snapshot is
    /// stale.
    /// </summary>
    private GridSector lastSector;
    private float lastGetGridStateTime;
    private object[] getSectorStateArgs;

    /// <summary>
    /// Both arrays are indexed by the flat ID row * currentWidth + col of the snapshot sector.
    /// </summary>
    private int[] linkBits;
    private int[] lockBits;
    private int currentWidth;
    private int currentHeight;

    /// <summary>
    /// dfsMarks records visited IDs for one search, and dfsStack holds the IDs waiting to be
    /// expanded.
    /// </summary>
    private bool[] dfsMarks;
    private int[] dfsStack;

		/// <summary>
		/// Marks cells that are already part of a group found during a full scan, so they are not
		/// used to start another search.
		/// </summary>
		private bool[] ccCellPosMarks;
    private int currentConnectedComponentIDsLength;
    private int[] currentConnectedComponentIDs;

    private CellPosConnectedComponent connectedComponent;
		private CellPosConnectedComponentsCollection ccCollection;

    /// <summary>
    /// Holds the original link bits of the cells overridden by GetBlockConnectedComponent until
    /// they are restored.
    /// </summary>
    private Dictionary<int, int> replacedLinkBits;

        /// <summary>
        /// The flat arrays have a fixed length of 108, so a sector's width * height must fit within
        /// that, because flat IDs index them directly.
        /// </summary>
        public GridConnectedComponentFinder(InGameGrid grid)
        {
            this.grid = grid;
            dfsStack = new int[108];
            dfsMarks = new bool[108];
            ccCellPosMarks = new bool[108];
            ccCollection = new CellPosConnectedComponentsCollection(GridSector.MAX_WIDTH, GridSector.MAX_HEIGHT);
            connectedComponent = new CellPosConnectedComponent(GridSector.MAX_WIDTH, GridSector.MAX_HEIGHT);
            linkBits = new int[108];
            lockBits = new int[108];
            currentConnectedComponentIDs = new int[108];
            getSectorStateArgs = new object[1];
            replacedLinkBits = new Dictionary<int, int>(2);
        }

		/// <summary>
		/// Refreshes the snapshot if needed, then scans the whole sector.
		/// </summary>
		public CellPosConnectedComponentsCollection GetAllBlockConnectedComponents(GridSector sector = null, bool isOrthgonalNeighbors = true)
		{
			sector = TryGetSectorState(sector);
			return FindAllBlockConnectedComponents(sector, isOrthgonalNeighbors);
		}

    /// <summary>
    /// The keys of cellPosContext are flat IDs and the values are link bits that are used in place
    /// of the real ones for this single search; the originals are kept in replacedLinkBits and
    /// written back afterwards, so later calls see the real snapshot. c is the column and r is the
    /// row.
    /// </summary>
    public CellPosConnectedComponent GetBlockConnectedComponent(int c, int r, GridSector sector = null, Dictionary<int, int> cellPosContext = null, bool isOrthgonalNeighbors = true)
    {
      sector = TryGetSectorState(sector);

      // Подменяем битовые маски блоков в клетках на заданные в cellPosContext.
      if (cellPosContext != null)
      {
        foreach (var sectorAbsoluteCellPosKey in cellPosContext.Keys)
        {
          replacedLinkBits[sectorAbsoluteCellPosKey] = linkBits[sectorAbsoluteCellPosKey];
          linkBits[sectorAbsoluteCellPosKey] = cellPosContext[sectorAbsoluteCellPosKey];
        }
      }

      var result = FindCellPosConnectedComponent(c, r, sector, isOrthgonalNeighbors);

      // Возвращаем битовые маски блоков в клетках на место.
      if (cellPosContext != null)
      {
        foreach (var sectorAbsoluteCellPosKey in replacedLinkBits.Keys)
        {
          linkBits[sectorAbsoluteCellPosKey] = replacedLinkBits[sectorAbsoluteCellPosKey];
        }
        replacedLinkBits.Clear();
      }

      return result;
    }

        /// <summary>
        /// A null sector means the grid's current one. State is taken again through
        /// InGThreadInvoker only when the sector differs from the last one or the grid changed
        /// after the last snapshot; the reused args array avoids a new allocation for each refresh.
        /// </summary>
        private GridSector TryGetSectorState(GridSector sector)
        {
            if (sector == null)
            {
                sector = grid.currentSector;
            }

            if (lastSector != sector || lastGetGridStateTime < grid.lastChangeTime)
            {
                getSectorStateArgs[0] = sector;
                InGThreadInvoker.RunInGThread(new System.Action<GridSector>(GetSectorState), getSectorStateArgs);
            }
            return sector;
        }

        /// <summary>
        /// Copies the sector's link and lock bits and its size into the flat arrays, then records
        /// which sector and which change time they match.
        /// </summary>
        private void GetSectorState(GridSector sector)
        {
            sector.FillHelperArrays(ref linkBits, ref lockBits);
            currentWidth = sector.width;
            currentHeight = sector.height;

            lastGetGridStateTime = grid.lastChangeTime;
            lastSector = sector;
        }

        /// <summary>
        /// Turns flat IDs back into coordinates; with width 6, ID 14 becomes column 14 % 6 = 2 and
        /// row 14 / 6 = 2. The same connectedComponent instance is returned each time.
        /// </summary>
        private CellPosConnectedComponent FindCellPosConnectedComponent(int c, int r, GridSector sector, bool isOrthgonalNeighbors)
        {
            var colsDirections = isOrthgonalNeighbors ? GridSector.colsDirectionsOrthogonal : GridSector.colsDirections;
            var rowsDirections = isOrthgonalNeighbors ? GridSector.rowsDirectionsOrthogonal : GridSector.rowsDirections;
            var directionsLength = colsDirections.Length;

            FindBlockConnectedComponent(c, r, colsDirections, rowsDirections, directionsLength);

            connectedComponent.length = currentConnectedComponentIDsLength;
            for (int i = 0; i < currentConnectedComponentIDsLength; i++)
            {
                connectedComponent.cellPositions[i] = sector.GetCellPositionForced(currentConnectedComponentIDs[i] % currentWidth, currentConnectedComponentIDs[i] / currentWidth);
            }

            return connectedComponent;
        }

        /// <summary>
        /// The scan runs column by column and skips marked cells and cells with zero link bits.
        /// Groups that come back empty (too small) mark nothing, so their cells may start another
        /// search later. Each kept group is appended at offset amountShift.
        /// </summary>
        private CellPosConnectedComponentsCollection FindAllBlockConnectedComponents(GridSector sector, bool isOrthgonalNeighbors = true)
        {
            ccCollection.adequateAmounts = 0;
            var ccCellPosMarksLength = ccCellPosMarks.Length;
            for (int i = 0; i < ccCellPosMarksLength; i++)
            {
                ccCellPosMarks[i] = false;
            }

						var amountShift = 0;
						for (int c = 0; c < currentWidth; c++)
						{
							for (int r = 0; r < currentHeight; r++)
							{
								var key = r * currentWidth + c;
								if (ccCellPosMarks[key] || linkBits[key] == 0)
									continue;

								var cc = FindCellPosConnectedComponent(c, r, sector, isOrthgonalNeighbors);
								if (cc.length == 0)
									continue;

								ccCollection.ccAmounts[ccCollection.adequateAmounts] = cc.length;
								for (int i = 0; i < cc.length; i++)
								{
									ccCellPosMarks[cc.cellPositions[i].currentSectorLocalID] = true;
									ccCollection.cellPositions[amountShift + i] = cc.cellPositions[i];
								}
								
								amountShift += ccCollection.ccAmounts[ccCollection.adequateAmounts];
								ccCollection.adequateAmounts += 1;
							}
						}
						
            return ccCollection;
        }

        /// <summary>
        /// The search starts at (c, r) without checking that cell's own link bits. If they are
        /// zero, no neighbour can match, the group has size 1, and it is then reset to 0. A
        /// neighbour is pushed only if it is in bounds, not yet visited, shares a link bit with the
        /// current cell and is not blocked by a lock bit.
        /// </summary>
        private void FindBlockConnectedComponent(int c, int r, int[] colsDirections, int[] rowsDirections, int directionsLength)
        {
            currentConnectedComponentIDsLength = 0;

            dfsStack[0] = r * currentWidth + c;
            var currentDFSStackIndex = 1;
            var dfsMarksLength = dfsMarks.Length;
            for (int i = 0; i < dfsMarksLength; i++)
            {
                dfsMarks[i] = false;
            }
            dfsMarks[dfsStack[0]] = true;

            while (currentDFSStackIndex > 0)
            {
                currentDFSStackIndex--;

                var currentBlockID = dfsStack[currentDFSStackIndex];
                var currentBlockCellCol = currentBlockID % currentWidth;
                var currentBlockCellRow = currentBlockID / currentWidth;

                currentConnectedComponentIDs[currentConnectedComponentIDsLength] = currentBlockID;
                currentConnectedComponentIDsLength++;

                for (int d = 0; d < directionsLength; d++)
                {
                    var directionBlockColIndex = currentBlockCellCol + colsDirections[d];
                    var directionBlockRowIndex = currentBlockCellRow + rowsDirections[d];

                    if (directionBlockColIndex < 0 || directionBlockRowIndex < 0 || directionBlockColIndex >= currentWidth || directionBlockRowIndex >= currentHeight)
                    {
                        continue;
                    }

                    var directionBlockID = directionBlockRowIndex * currentWidth + directionBlockColIndex;
                    if (dfsMarks[directionBlockID])
                    {
                        continue;
                    }

                    if ((linkBits[currentBlockID] & linkBits[directionBlockID]) == 0)
                    {
                        continue;
                    }

                    // Lock bits act as walls: 1 blocks leaving toward row + 1, 4 blocks entering
                    // from row - 1, 2 blocks toward col + 1 and 8 toward col - 1. A step is cut if
                    // either side has its facing bit set; for example, going down from a cell with
                    // lock 1 is refused. A diagonal step must pass both the row check and the
                    // column check.
                    if (rowsDirections[d] == 1 && ( (lockBits[currentBlockID] & 1) != 0  || (lockBits[directionBlockID] & 4) != 0 ))
                    {
                        continue;
                    }

                    if (rowsDirections[d] == -1 && ( (lockBits[currentBlockID] & 4) != 0  || (lockBits[directionBlockID] & 1) != 0 ))
                    {
                        continue;
                    }

                    if (colsDirections[d] == 1 && ( (lockBits[currentBlockID] & 2) != 0  || (lockBits[directionBlockID] & 8) != 0 ))
                    {
                        continue;
                    }

                    if (colsDirections[d] == -1 && ( (lockBits[currentBlockID] & 8) != 0  || (lockBits[directionBlockID] & 2) != 0 ))
                    {
                        continue;
                    }

                    dfsMarks[directionBlockID] = true;
                    dfsStack[currentDFSStackIndex] = directionBlockID;
                    currentDFSStackIndex++;
                }
            }

            // Groups smaller than MIN_BLOCKS_IN_CONNECTED_COMPONENT are reported with length 0,
            // for example a pair of two matching cells.
            if (currentConnectedComponentIDsLength < MIN_BLOCKS_IN_CONNECTED_COMPONENT)
            {
                currentConnectedComponentIDsLength = 0;
            }
        }
    }
}
