/*
 * Debug tool that swaps the blocks of two cells the user taps in turn. ToolAction subscribes the
 * first-touch handler on every cell position in the current sector. The first valid tap stores
 * that cell and moves all cells over to the second-touch handler. The second valid tap
 * unsubscribes and swaps the two blocks through grid.shuffleBlocks. Both blocks are flagged as
 * being interacted with during the swap, and the handler then calls CompleteAction.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.DebugTools;
using Assets.Scripts.inGame.grid;

public class SwapCellPosition : BaseDebugTool
{
	private CellPosition firstCell;

	/// <summary>
	/// Looked up in SceneComponentProvider on every access.
	/// </summary>
	protected static InGameGrid grid
	{
		get { return SceneComponentProvider.GetComponent(typeof (InGameGrid)) as InGameGrid; }
	}

	protected override void ToolAction()
	{
		List<CellPosition> cellPositions = grid.currentSector.allCellPositionList;
		
		for (int i = cellPositions.Count - 1; i >= 0; i--)
		{
			cellPositions[i].onTouchDownEvent += OnCellPositionFirstTouchDown;
		}

		// Clears any cell left over from an earlier use before waiting for the first tap.
		firstCell = null;
	}

	protected void OnCellPositionFirstTouchDown(CellPosition cp)
	{
		// A tap on a cell without a block is ignored, and the first-touch handlers stay attached
		// for another try.
		if (!ValidateCell(cp))
			return;

		firstCell = cp;

		List<CellPosition> cellPositions = grid.currentSector.allCellPositionList;
		
		for (int i = cellPositions.Count - 1; i >= 0; i--)
		{
			cellPositions[i].onTouchDownEvent -= OnCellPositionFirstTouchDown;
			cellPositions[i].onTouchDownEvent += OnCellPositionSecondTouchDown;
		}
	}

	protected void OnCellPositionSecondTouchDown(CellPosition cp)
	{
		// If either cell has lost its block, nothing happens and the second-touch handlers stay
		// attached.
		if (!ValidateCell(firstCell) || !ValidateCell(cp)) 
			return;
			
		List<CellPosition> cellPositions = grid.currentSector.allCellPositionList;
		
		for (int i = cellPositions.Count - 1; i >= 0; i--)
		{
			cellPositions[i].onTouchDownEvent -= OnCellPositionSecondTouchDown;
		}

		// The interaction flag is set on both blocks only for the duration of the shuffleBlocks
		// call and cleared right after it.
		firstCell.cell.block.IsBeingInteractedWith = true;
		cp.cell.block.IsBeingInteractedWith = true;
		grid.shuffleBlocks(firstCell, cp);
		firstCell.cell.block.IsBeingInteractedWith = false;
		cp.cell.block.IsBeingInteractedWith = false;

		CompleteAction();
	}

	protected bool ValidateCell(CellPosition cellPos)
	{
		return cellPos != null && cellPos.cell != null && cellPos.cell.block != null;
	}
}
