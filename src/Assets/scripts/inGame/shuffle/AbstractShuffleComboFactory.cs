/*
 * Base for MonoBehaviours that build a shuffle combo from two cell positions, plus static searches
 * that gather target cells around a centre cell of a shared grid. The grid is a static field that
 * the first factory to run Start fetches from SceneComponentProvider, so the searches need that
 * Start to have run. The serializable structs and enum let the inspector describe a combo group's
 * action, flow, delay, effect, conversions and target search rules. Every search except the
 * by-view one lists the centre cell first and then walks outward one distance at a time, keeping
 * every cell found, only cells whose block links with the centre's block, or only cells holding
 * the centre block's id.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame.shuffle.shuffleCombo;
using Assets.Scripts.inGame.shuffle.shuffleCombo;
using UnityEngine;

namespace Assets.scripts.inGame.shuffle
{
	public abstract class AbstractShuffleComboFactory : MonoBehaviour
	{
		public int bonusScore;

		public string comboSoundVariation;

		/// <summary>
		/// Static, so every factory instance and subclass shares one grid reference; it is fetched
		/// once and not refreshed by this class.
		/// </summary>
		protected static InGameGrid grid;

		/// <summary>
		/// Serializable so Unity can show and save these values inside component fields; radius and
		/// length line up with the parameters of the search helpers.
		/// </summary>
		[System.Serializable]
		public struct CellPositionSearchParams
		{
			public CellPositionSearchRuleType searchRule;

			public int radius;

			public int length;

			public string viewName;
		}

		public enum CellPositionSearchRuleType
		{
			allAround,
			hLine,
			vLine,
			byLinkBit,
			byId,
			otherCell,
			byView
		}

		/// <summary>
		/// Serializable group settings edited in the inspector; targetParams holds the search rules
		/// used to gather the group's target cells.
		/// </summary>
		[System.Serializable]
		public struct ComboGroupParams
		{
			public ComboActionType comboAction;

			public ComboFlowType comboFlowType;

			public float startDelay;

			public AbstractComboEffectCreator groupEffect;

			public SpecialConversionRule[] specialConversions;

			public CellPositionSearchParams[] targetParams;
		}

		public abstract AbstractShuffleCombo CreateCombo(CellPosition fCellPos, CellPosition sCellPos, bool carpet);

		protected virtual void Start()
		{
			// Only the first factory to start performs the lookup; later ones reuse the shared
			// value.
			if (grid == null)
			{
				grid = SceneComponentProvider.GetComponent(typeof(InGameGrid)) as InGameGrid;
			}
		}

		/// <summary>
		/// Walks square rings around cellPos at distances 1 to radius. Each ring adds its left and
		/// right columns over the clamped rows, then its top and bottom rows without the corner
		/// columns. Columns and rows outside the grid are still passed to the indexer, and only
		/// non-null results are kept.
		/// </summary>
		protected static List<CellPosition> GetCellPositionsAround(CellPosition cellPos, int radius)
		{
			int distance = 1;
			if (radius < 0)
			{
				// A negative radius means the larger grid dimension, enough to reach every cell;
				// for a grid 6 wide and 9 tall the radius becomes 9.
				radius = ((grid.width <= grid.height) ? grid.height : grid.width);
			}
			List<CellPosition> list = new List<CellPosition>();
			list.Add(cellPos);
			while (distance <= radius)
			{
				// Clamps the ring's row range to the grid; "<= 0 ? 0" gives the same result as
				// taking the maximum with zero.
				int first = ((cellPos.currentSectorLocalRow - distance <= 0) ? 0 : (cellPos.currentSectorLocalRow - distance));
				int last = ((cellPos.currentSectorLocalRow + distance >= grid.height) ? (grid.height - 1) : (cellPos.currentSectorLocalRow + distance));
				for (int i = first; i <= last; i++)
				{
					CellPosition cellPosition = grid[cellPos.currentSectorLocalCol - distance, i];
					if (cellPosition != null)
					{
						list.Add(cellPosition);
					}
					cellPosition = grid[cellPos.currentSectorLocalCol + distance, i];
					if (cellPosition != null)
					{
						list.Add(cellPosition);
					}
				}
				// The range is shrunk by one at each end because the column loop above already
				// added the corners. Example at column 3 and distance 1: only column 3 is visited
				// here, which adds the cells directly above and below.
				first = ((cellPos.currentSectorLocalCol - distance + 1 <= 0) ? 0 : (cellPos.currentSectorLocalCol - distance + 1));
				last = ((cellPos.currentSectorLocalCol + distance - 1 >= grid.width) ? (grid.width - 1) : (cellPos.currentSectorLocalCol + distance - 1));
				for (int j = first; j <= last; j++)
				{
					CellPosition cellPosition2 = grid[j, cellPos.currentSectorLocalRow - distance];
					if (cellPosition2 != null)
					{
						list.Add(cellPosition2);
					}
					cellPosition2 = grid[j, cellPos.currentSectorLocalRow + distance];
					if (cellPosition2 != null)
					{
						list.Add(cellPosition2);
					}
				}
				distance++;
				// Stops once the next ring would lie fully outside the grid on all four sides. On
				// an 8x8 grid with the centre at (3,3), distance becomes 5 after ring 4, and 3-5<0
				// and 3+5>=8 both hold, so the loop ends even though the default radius is 8.
				if (cellPos.currentSectorLocalRow - distance < 0 && cellPos.currentSectorLocalRow + distance >= grid.height && cellPos.currentSectorLocalCol - distance < 0 && cellPos.currentSectorLocalCol + distance >= grid.width)
				{
					break;
				}
			}
			return list;
		}

		/// <summary>
		/// Collects a horizontal band around cellPos: the centre row plus lineRadius rows on each
		/// side, reaching lineLength columns either way. A negative lineLength means the grid
		/// width. A negative lineRadius makes the row range empty, which leaves only the centre
		/// row.
		/// </summary>
		protected static List<CellPosition> GetCellPositionsInLineH(CellPosition cellPos, int lineRadius = 1, int lineLength = -1)
		{
			int distance = 1;
			List<CellPosition> list = new List<CellPosition>();
			if (lineLength < 0)
			{
				lineLength = grid.width;
			}
			list.Add(cellPos);
			int first = ((cellPos.currentSectorLocalRow - lineRadius <= 0) ? 0 : (cellPos.currentSectorLocalRow - lineRadius));
			int last = ((cellPos.currentSectorLocalRow + lineRadius >= grid.height) ? (grid.height - 1) : (cellPos.currentSectorLocalRow + lineRadius));
			// Adds the centre column's band cells above and below the centre row. With lineRadius
			// 1 and the centre on row 0, the range is clamped to rows 0 to 1, so only row 1 is
			// added.
			while (first <= last)
			{
				if (first != cellPos.currentSectorLocalRow)
				{
					CellPosition cellPosition = grid[cellPos.currentSectorLocalCol, first];
					if (cellPosition != null)
					{
						list.Add(cellPosition);
					}
				}
				first++;
			}
			// Order for the centre at (3,3) with lineRadius 1, at distance 1: (2,3), (4,3), then
			// (4,2), (2,2), (4,4), (2,4).
			while (distance <= lineLength)
			{
				// These two cells sit on the centre row, which the band loop below skips, so each
				// centre-row cell is added once.
				CellPosition cellPosition2 = grid[cellPos.currentSectorLocalCol - distance, cellPos.currentSectorLocalRow];
				if (cellPosition2 != null)
				{
					list.Add(cellPosition2);
				}
				cellPosition2 = grid[cellPos.currentSectorLocalCol + distance, cellPos.currentSectorLocalRow];
				if (cellPosition2 != null)
				{
					list.Add(cellPosition2);
				}
				first = ((cellPos.currentSectorLocalRow - lineRadius <= 0) ? 0 : (cellPos.currentSectorLocalRow - lineRadius));
				last = ((cellPos.currentSectorLocalRow + lineRadius >= grid.height) ? (grid.height - 1) : (cellPos.currentSectorLocalRow + lineRadius));
				for (int i = first; i <= last; i++)
				{
					if (i == cellPos.currentSectorLocalRow)
					{
						continue;
					}
					cellPosition2 = grid[cellPos.currentSectorLocalCol + distance, i];
					if (cellPosition2 != null)
					{
						list.Add(cellPosition2);
					}
					cellPosition2 = grid[cellPos.currentSectorLocalCol - distance, i];
					if (cellPosition2 != null)
					{
						list.Add(cellPosition2);
					}
				}
				distance++;
				// Ends once both column ends of the next distance fall outside the grid; rows
				// never end the walk.
				if (cellPos.currentSectorLocalCol - distance < 0 && cellPos.currentSectorLocalCol + distance >= grid.width)
				{
					break;
				}
			}
			return list;
		}

		/// <summary>
		/// Vertical counterpart of GetCellPositionsInLineH with the roles of rows and columns
		/// swapped: a band of lineRadius columns around the centre column, reaching lineLength rows
		/// up and down. A negative lineLength means the grid height.
		/// </summary>
		protected static List<CellPosition> GetCellPositionsInLineV(CellPosition cellPos, int lineRadius = 1, int lineLength = -1)
		{
			int distance = 1;
			List<CellPosition> list = new List<CellPosition>();
			if (lineLength < 0)
			{
				lineLength = grid.height;
			}
			// A negative band radius is clamped to zero here, which leaves just the centre column.
			if (lineRadius < 0)
			{
				lineRadius = 0;
			}
			list.Add(cellPos);
			int first = ((cellPos.currentSectorLocalCol - lineRadius <= 0) ? 0 : (cellPos.currentSectorLocalCol - lineRadius));
			int last = ((cellPos.currentSectorLocalCol + lineRadius >= grid.width) ? (grid.width - 1) : (cellPos.currentSectorLocalCol + lineRadius));
			while (first <= last)
			{
				if (first != cellPos.currentSectorLocalCol)
				{
					CellPosition cellPosition = grid[first, cellPos.currentSectorLocalRow];
					if (cellPosition != null)
					{
						list.Add(cellPosition);
					}
				}
				first++;
			}
			while (distance <= lineLength)
			{
				CellPosition cellPosition2 = grid[cellPos.currentSectorLocalCol, cellPos.currentSectorLocalRow - distance];
				if (cellPosition2 != null)
				{
					list.Add(cellPosition2);
				}
				cellPosition2 = grid[cellPos.currentSectorLocalCol, cellPos.currentSectorLocalRow + distance];
				if (cellPosition2 != null)
				{
					list.Add(cellPosition2);
				}
				first = ((cellPos.currentSectorLocalCol - lineRadius <= 0) ? 0 : (cellPos.currentSectorLocalCol - lineRadius));
				last = ((cellPos.currentSectorLocalCol + lineRadius >= grid.width) ? (grid.width - 1) : (cellPos.currentSectorLocalCol + lineRadius));
				for (int i = first; i <= last; i++)
				{
					if (i == cellPos.currentSectorLocalCol)
					{
						continue;
					}
					cellPosition2 = grid[i, cellPos.currentSectorLocalRow + distance];
					if (cellPosition2 != null)
					{
						list.Add(cellPosition2);
					}
					cellPosition2 = grid[i, cellPos.currentSectorLocalRow - distance];
					if (cellPosition2 != null)
					{
						list.Add(cellPosition2);
					}
				}
				distance++;
				// Ends once both row ends of the next distance fall outside the grid.
				if (cellPos.currentSectorLocalRow - distance < 0 && cellPos.currentSectorLocalRow + distance >= grid.height)
				{
					break;
				}
			}
			return list;
		}

		/// <summary>
		/// Uses the same ring walk and early stop as GetCellPositionsAround, but keeps a cell only
		/// if it holds a block whose willLink accepts the centre cell's block. The centre cell is
		/// always listed first, without that test. cellPos.cell is read for every candidate, so it
		/// must be non-null.
		/// </summary>
		protected static List<CellPosition> GetCellPositionsAroundByLinkBit(CellPosition cellPos, int radius = -1)
		{
			int distance = 1;
			if (radius < 0)
			{
				radius = ((grid.width <= grid.height) ? grid.height : grid.width);
			}
			List<CellPosition> list = new List<CellPosition>();
			list.Add(cellPos);
			while (distance <= radius)
			{
				int first = ((cellPos.currentSectorLocalRow - distance <= 0) ? 0 : (cellPos.currentSectorLocalRow - distance));
				int last = ((cellPos.currentSectorLocalRow + distance >= grid.height) ? (grid.height - 1) : (cellPos.currentSectorLocalRow + distance));
				for (int i = first; i <= last; i++)
				{
					CellPosition cellPosition = grid[cellPos.currentSectorLocalCol - distance, i];
					if (cellPosition != null && cellPosition.cell != null && cellPosition.cell.block != null && cellPosition.cell.block.willLink(cellPos.cell.block))
					{
						list.Add(cellPosition);
					}
					cellPosition = grid[cellPos.currentSectorLocalCol + distance, i];
					if (cellPosition != null && cellPosition.cell != null && cellPosition.cell.block != null && cellPosition.cell.block.willLink(cellPos.cell.block))
					{
						list.Add(cellPosition);
					}
				}
				first = ((cellPos.currentSectorLocalCol - distance + 1 <= 0) ? 0 : (cellPos.currentSectorLocalCol - distance + 1));
				last = ((cellPos.currentSectorLocalCol + distance - 1 >= grid.width) ? (grid.width - 1) : (cellPos.currentSectorLocalCol + distance - 1));
				for (int j = first; j <= last; j++)
				{
					CellPosition cellPosition2 = grid[j, cellPos.currentSectorLocalRow - distance];
					if (cellPosition2 != null && cellPosition2.cell != null && cellPosition2.cell.block != null && cellPosition2.cell.block.willLink(cellPos.cell.block))
					{
						list.Add(cellPosition2);
					}
					cellPosition2 = grid[j, cellPos.currentSectorLocalRow + distance];
					if (cellPosition2 != null && cellPosition2.cell != null && cellPosition2.cell.block != null && cellPosition2.cell.block.willLink(cellPos.cell.block))
					{
						list.Add(cellPosition2);
					}
				}
				distance++;
				if (cellPos.currentSectorLocalRow - distance < 0 && cellPos.currentSectorLocalRow + distance >= grid.height && cellPos.currentSectorLocalCol - distance < 0 && cellPos.currentSectorLocalCol + distance >= grid.width)
				{
					break;
				}
			}
			return list;
		}

		/// <summary>
		/// Checks only the orthogonal neighbours returned by the grid, reading the first length
		/// entries of that array rather than its full size. A neighbour is kept if it has a cell
		/// that ContainsBlock reports true for with the given view. The centre cell itself is not
		/// added.
		/// </summary>
		protected static List<CellPosition> GetCellPositionsAroundByView(CellPosition cellPos, string view, int radius = -1)
		{
			int length;
			CellPosition[] orthogonalNeighbourCellPositionsForced = grid.GetOrthogonalNeighbourCellPositionsForced(cellPos, out length);
			List<CellPosition> list = new List<CellPosition>();
			for (int i = 0; i < length; i++)
			{
				if (orthogonalNeighbourCellPositionsForced[i] != null && orthogonalNeighbourCellPositionsForced[i].cell != null && orthogonalNeighbourCellPositionsForced[i].cell.ContainsBlock(view, true))
				{
					list.Add(orthogonalNeighbourCellPositionsForced[i]);
				}
			}
			return list;
		}

		/// <summary>
		/// Ring walk keeping cells that hold a block with the start block's id and no plague; a
		/// start cell holding dirtyBlockView yields an empty list.
		/// </summary>
		protected static List<CellPosition> GetCellPositionsAroundById(CellPosition cellPos, int radius = -1)
		{
			int distance = 1;
			if (radius < 0)
			{
				radius = ((grid.width <= grid.height) ? grid.height : grid.width);
			}
			List<CellPosition> list = new List<CellPosition>();
			// This check runs before the centre is added, so a dirty start cell gives an empty
			// list rather than one holding just the centre.
			if (cellPos.cell.ContainsBlock("dirtyBlockView", false))
			{
				return list;
			}
			list.Add(cellPos);
			while (distance <= radius)
			{
				int first = ((cellPos.currentSectorLocalRow - distance <= 0) ? 0 : (cellPos.currentSectorLocalRow - distance));
				int last = ((cellPos.currentSectorLocalRow + distance >= grid.height) ? (grid.height - 1) : (cellPos.currentSectorLocalRow + distance));
				for (int i = first; i <= last; i++)
				{
					CellPosition cellPosition = grid[cellPos.currentSectorLocalCol - distance, i];
					// Compares each candidate against the centre cell's block model Id, so the
					// centre cell must hold a block.
					if (cellPosition != null && cellPosition.cell != null && cellPosition.cell.block != null && cellPosition.cell.ContainsBlock(cellPos.cell.block.blockModel.Id, true) && !cellPosition.cell.ContainsBlock("jb_plague", false))
					{
						list.Add(cellPosition);
					}
					cellPosition = grid[cellPos.currentSectorLocalCol + distance, i];
					if (cellPosition != null && cellPosition.cell != null && cellPosition.cell.block != null && cellPosition.cell.ContainsBlock(cellPos.cell.block.blockModel.Id, true) && !cellPosition.cell.ContainsBlock("jb_plague", false))
					{
						list.Add(cellPosition);
					}
				}
				first = ((cellPos.currentSectorLocalCol - distance + 1 <= 0) ? 0 : (cellPos.currentSectorLocalCol - distance + 1));
				last = ((cellPos.currentSectorLocalCol + distance - 1 >= grid.width) ? (grid.width - 1) : (cellPos.currentSectorLocalCol + distance - 1));
				for (int j = first; j <= last; j++)
				{
					CellPosition cellPosition2 = grid[j, cellPos.currentSectorLocalRow - distance];
					if (cellPosition2 != null && cellPosition2.cell != null && cellPosition2.cell.block != null && cellPosition2.cell.ContainsBlock(cellPos.cell.block.blockModel.Id, true) && !cellPosition2.cell.ContainsBlock("jb_plague", false))
					{
						list.Add(cellPosition2);
					}
					cellPosition2 = grid[j, cellPos.currentSectorLocalRow + distance];
					if (cellPosition2 != null && cellPosition2.cell != null && cellPosition2.cell.block != null && cellPosition2.cell.ContainsBlock(cellPos.cell.block.blockModel.Id, true) && !cellPosition2.cell.ContainsBlock("jb_plague", false))
					{
						list.Add(cellPosition2);
					}
				}
				distance++;
				// Same stop rule as GetCellPositionsAround: the walk ends when the next ring is
				// outside the grid on every side.
				if (cellPos.currentSectorLocalRow - distance < 0 && cellPos.currentSectorLocalRow + distance >= grid.height && cellPos.currentSectorLocalCol - distance < 0 && cellPos.currentSectorLocalCol + distance >= grid.width)
				{
					break;
				}
			}
			return list;
		}
	}
}
