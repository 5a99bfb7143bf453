/*
 * A multi-cell element anchored at its cell position that spans width columns to the right and
 * height rows downward. Once the grid is built it watches every cell layer with life left and
 * every non-dynamic block with life left inside that rectangle. It destroys itself when the last
 * watched item is destroyed, and its destruction damages every covered position except those
 * holding a magic candy block. SetCellModel decides whether to build the watch list now or wait
 * until the game cycle leaves its inited or notInited state.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.InGameCycleController;

public class BearCell : InGame.NonGridCell
{
	public override List<CellPosition> CoveredCellPositions
	{
		get
		{
			List<CellPosition> list = new List<CellPosition>();
			if (this.cellPosition == null)
			{
				return list;
			}
			// Rows go down from the anchor. With anchor column 4, row 7, width 2 and height 2, the
			// covered positions are (4,7), (5,7), (4,6) and (5,6); positions the grid returns as
			// null are left out.
			for (int i = 0; i < this.height; i++)
			{
				for (int j = 0; j < this.width; j++)
				{
					CellPosition cellPosition = this.grid.GlobalGetCellPositionForced(this.cellPosition.globalCol + j, this.cellPosition.globalRow - i);
					if (!(cellPosition == null))
					{
						list.Add(cellPosition);
					}
				}
			}
			return list;
		}
	}

	public override List<CellPosition> ObservingCellPositions
	{
		get
		{
			if (this.cellPosition == null)
			{
				return new List<CellPosition>();
			}
			// The set removes duplicates, since several watched cell layers and blocks can sit at
			// one position.
			this.observedCellPositionHashSet.Clear();
			foreach (CellPosition item in this.observingCells.Values)
			{
				this.observedCellPositionHashSet.Add(item);
			}
			foreach (CellPosition item in this.observingBlocks.Values)
			{
				this.observedCellPositionHashSet.Add(item);
			}
			return new List<CellPosition>(this.observedCellPositionHashSet);
		}
	}

	private static BaseInGameCycleController ingameCycleController
	{
		get
		{
			return SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;
		}
	}

	public override void SetCellModel(CellModel cellModel)
	{
		base.SetCellModel(cellModel);
		BearCellModel bearCellModel = (BearCellModel)cellModel;
		if (bearCellModel == null)
		{
			return;
		}
		this.width = bearCellModel.width;
		this.height = bearCellModel.height;
		this.grid = (SceneComponentProvider.GetComponent(typeof(InGameGrid)) as InGameGrid);
		// While the game is still inited or notInited, building the watch list is put off until
		// OnIngameStateChanged sees a later state.
		if (BearCell.ingameCycleController.CurrentInGameState == AbstractInGameCycleController.InGameState.inited || BearCell.ingameCycleController.CurrentInGameState == AbstractInGameCycleController.InGameState.notInited)
		{
			BearCell.ingameCycleController.CurrentInGameStateChangeEventHandler += this.OnIngameStateChanged;
		}
		else
		{
			this.OnGridBuildComplete();
		}
	}

	protected override void OnDestroyThis()
	{
		base.OnDestroyThis();
		foreach (Cell key in this.observingCells.Keys)
		{
			key.DestroyEventHandler -= this.OnObservingDummyCellDestroy;
		}
		this.observingCells.Clear();
		List<CellPosition> coveredCellPositions = this.CoveredCellPositions;
		// Covered cells are gathered into one elements-type damage controller and hit together.
		CellPositionDamagingController damageController = (SceneComponentProvider.GetComponent(typeof(CellPositionDamagingControllerFactory)) as CellPositionDamagingControllerFactory).CreateCellPositionDamagingController(DamageType.Elements, 0);
		for (int i = 0; i < coveredCellPositions.Count; i++)
		{
			if (!(coveredCellPositions[i] == null) && !(coveredCellPositions[i].cell == null) && !(coveredCellPositions[i].cell.block is MagicCandyBlock))
			{
				damageController.AddCellPos(coveredCellPositions[i], false);
			}
		}
		// Activity is confirmed before the damage is applied.
		BearCell.ingameCycleController.ConfirmActivityFor(0.15f);
		damageController.Damage(false);
	}

	private void OnIngameStateChanged(AbstractInGameCycleController.InGameState prevState, AbstractInGameCycleController.InGameState curState)
	{
		if (curState == AbstractInGameCycleController.InGameState.inited || curState == AbstractInGameCycleController.InGameState.notInited)
		{
			return;
		}
		// The handler unsubscribes itself, so the watch list is built only once.
		BearCell.ingameCycleController.CurrentInGameStateChangeEventHandler -= this.OnIngameStateChanged;
		this.OnGridBuildComplete();
	}

	private void OnGridBuildComplete()
	{
		if (this.cellPosition == null)
		{
			return;
		}
		// New dictionaries replace any earlier ones, and each watched item gets a destroy handler
		// that removes it again.
		this.observingCells = new Dictionary<Cell, CellPosition>();
		this.observingBlocks = new Dictionary<Block, CellPosition>();
		for (int i = 0; i < this.width; i++)
		{
			for (int j = 0; j < this.height; j++)
			{
				CellPosition cellPosition = this.grid.GlobalGetCellPositionForced(this.cellPosition.globalCol + i, this.cellPosition.globalRow - j);
				if (cellPosition == null)
				{
					continue;
				}
				for (Cell cell = cellPosition.cell; cell != null; cell = cell.decoratedCell)
				{
					if (cell.lifeCount > 0)
					{
						this.observingCells.Add(cell, cellPosition);
						cell.DestroyEventHandler += this.OnObservingDummyCellDestroy;
					}
				}
				if (cellPosition.cell != null)
				{
					for (Block block = cellPosition.cell.block; block != null; block = block.decoratedBlock)
					{
						if (!(block == null) && !block.dynamic && block.lifeCount > 0)
						{
							this.observingBlocks.Add(block, cellPosition);
							block.destroyEventHandler += this.OnObservingBlockDestroy;
						}
					}
				}
			}
		}
		// A rectangle with nothing to watch removes the bear right away.
		if (this.observingCells.Count == 0 && this.observingBlocks.Count == 0)
		{
			this.DestroySelf();
		}
	}

	private void OnObservingDummyCellDestroy(Cell cell)
	{
		this.observingCells.Remove(cell);
		cell.DestroyEventHandler -= this.OnObservingDummyCellDestroy;
		if (this.observingCells.Count == 0 && this.observingBlocks.Count == 0)
		{
			// Destroying self here runs OnDestroyThis, which damages the covered cells.
			this.DestroySelf();
			BearCell.ingameCycleController.ConfirmActivityFor(1.8f);
		}
	}

	private void OnObservingBlockDestroy(Block block, bool isSilent)
	{
		this.observingBlocks.Remove(block);
		block.destroyEventHandler -= this.OnObservingBlockDestroy;
		if (this.observingCells.Count == 0 && this.observingBlocks.Count == 0)
		{
			this.DestroySelf();
			BearCell.ingameCycleController.ConfirmActivityFor(1.8f);
		}
	}

	public void SetActualCellPosition(CellPosition cellPos)
	{
		this.cellPosition = cellPos;
	}

	public bool CoverCellPos(CellPosition cellPos)
	{
		if (this.cellPosition == null || cellPos == null)
		{
			return false;
		}
		// Uses sector-local coordinates with the anchor as the top-left corner. A column counts
		// when anchorCol <= col < anchorCol + width, and a row counts when anchorRow - height <
		// row <= anchorRow; with anchor row 7 and height 2, rows 7 and 6 match.
		int anchorCol = this.cellPosition.currentSectorLocalCol;
		int col = cellPos.currentSectorLocalCol;
		int anchorRow = this.cellPosition.currentSectorLocalRow;
		int row = cellPos.currentSectorLocalRow;
		return anchorCol <= col && col < anchorCol + this.width && anchorRow >= row && row > anchorRow - this.height;
	}

	public int width;

	public int height;

	private Dictionary<Cell, CellPosition> observingCells;

	private Dictionary<Block, CellPosition> observingBlocks;

	private InGameGrid grid;

	private HashSet<CellPosition> observedCellPositionHashSet = new HashSet<CellPosition>();
}
