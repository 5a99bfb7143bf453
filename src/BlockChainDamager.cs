using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.InGameCycleController;
using InGame;

/// <summary>
/// Finds the block chains (matched figures) on the current sector and destroys them: every figure
/// gets a Match3 damage controller over its cells; a figure that gives a bonus block gets a bonus
/// controller that gathers the blocks and leaves the bonus block in the cell moved last.
/// </summary>
public class BlockChainDamager
{
	/// <summary>
	/// Raised with the figures just found, before they are damaged.
	/// </summary>
	public static event Action<List<IShuffleFigure>> OnFindBlockChains;

	private readonly ShuffleInGameCycleController inGame;
	private readonly GridConnectedComponentFinder ccFinder;

	public BlockChainDamager(ShuffleInGameCycleController inGame)
	{
		this.inGame = inGame;
		ccFinder = new GridConnectedComponentFinder(inGame.Grid);
	}

	private CellPositionDamagingControllerFactory DamagingControllerFactory
	{
		get { return (CellPositionDamagingControllerFactory)SceneComponentProvider.GetComponent(typeof(CellPositionDamagingControllerFactory)); }
	}

	/// <summary>
	/// The figures that a swap of the two cells made, at either of them.
	/// </summary>
	public List<IShuffleFigure> findBlockChains(CellPosition firstCell, CellPosition secondCell)
	{
		List<IShuffleFigure> figures = new List<IShuffleFigure>();
		HashSet<CellPosition> taken = new HashSet<CellPosition>();
		foreach (CellPosition cellPos in new[] { firstCell, secondCell })
		{
			if (cellPos == null || taken.Contains(cellPos) || cellPos.cell == null || cellPos.cell.block == null)
			{
				continue;
			}
			CellPosConnectedComponent cc = ccFinder.GetBlockConnectedComponent(cellPos.currentSectorLocalCol, cellPos.currentSectorLocalRow);
			if (cc.length == 0)
			{
				continue;
			}
			IShuffleFigure figure = inGame.figureSelector.findShuffleFigure(cc.cellPositions, 0, cc.length);
			if (figure == null || !figure.cellPositions.Contains(cellPos))
			{
				continue;
			}
			figures.Add(figure);
			taken.UnionWith(figure.cellPositions);
		}
		return figures;
	}

	/// <summary>
	/// Destroys the given figures, or every figure on the sector when none are given. A figure
	/// with a block that is still moving, or that verify rejects, is left for a later pass.
	/// </summary>
	public void tryDestroyBlockChains(List<IShuffleFigure> blockChains = null, Func<IShuffleFigure, bool> verify = null)
	{
		if (blockChains == null)
		{
			blockChains = findAllBlockChains();
		}

		List<IShuffleFigure> figures = new List<IShuffleFigure>();
		foreach (IShuffleFigure figure in blockChains)
		{
			if (!IsSettled(figure))
			{
				continue;
			}
			if (verify != null && !verify(figure))
			{
				continue;
			}
			figures.Add(figure);
		}
		if (figures.Count == 0)
		{
			return;
		}

		if (OnFindBlockChains != null)
		{
			OnFindBlockChains(figures);
		}

		foreach (IShuffleFigure figure in figures)
		{
			DestroyFigure(figure);
		}
	}

	/// <summary>
	/// True when some sector of the grid holds a figure.
	/// </summary>
	public bool CheckBlockChainExistGlobal()
	{
		foreach (GridSector sector in inGame.Grid.sectors)
		{
			CellPosConnectedComponentsCollection collection = ccFinder.GetAllBlockConnectedComponents(sector);
			int head = 0;
			for (int i = 0; i < collection.adequateAmounts; i++)
			{
				int limit = head + collection.ccAmounts[i];
				if (inGame.figureSelector.findShuffleFigure(collection.cellPositions, head, limit) != null)
				{
					return true;
				}
				head = limit;
			}
		}
		return false;
	}

	private List<IShuffleFigure> findAllBlockChains()
	{
		List<IShuffleFigure> figures = new List<IShuffleFigure>();
		CellPosConnectedComponentsCollection collection = ccFinder.GetAllBlockConnectedComponents();
		int head = 0;
		for (int i = 0; i < collection.adequateAmounts; i++)
		{
			int limit = head + collection.ccAmounts[i];
			IShuffleFigure figure = inGame.figureSelector.findShuffleFigure(collection.cellPositions, head, limit);
			if (figure != null)
			{
				figures.Add(figure);
			}
			head = limit;
		}
		return figures;
	}

	/// <summary>
	/// A figure is matched only while none of its blocks falls or is held by an effect.
	/// </summary>
	private static bool IsSettled(IShuffleFigure figure)
	{
		foreach (CellPosition cellPos in figure.cellPositions)
		{
			if (cellPos.IsLock || cellPos.cell == null || cellPos.cell.block == null)
			{
				return false;
			}
			Block block = cellPos.cell.block;
			if (block.isCollapsing || block.IsKindaCollapsing)
			{
				return false;
			}
		}
		return true;
	}

	private void DestroyFigure(IShuffleFigure figure)
	{
		CellPositionDamagingControllerFactory factory = DamagingControllerFactory;
		ShuffleFigureController figureController = new ShuffleFigureController(figure, null);

		CellPositionDamagingController cpDmgController;
		if (figureController.IsBonusFigure)
		{
			cpDmgController = factory.CreateBonusCellPositionDamagingController(figureController, DamageType.Match3);
			figureController.registerCellPosDmgController(cpDmgController);
		}
		else
		{
			cpDmgController = factory.CreateCellPositionDamagingController(DamageType.Match3);
		}

		foreach (CellPosition cellPos in figure.cellPositions)
		{
			cpDmgController.AddCellPos(cellPos);
		}

		if (cpDmgController.Count == 0)
		{
			cpDmgController.DestroySelf();
			return;
		}
		cpDmgController.CheckCarpetNecesity();
		cpDmgController.Damage();
	}
}
