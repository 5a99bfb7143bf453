/*
 * Spreads ivy over the grid after player steps. Build subscribes to step completion and grid build
 * completion, takes the ivy block and cell models from the banks, and starts a polling coroutine.
 * Each counted step adds a pending growth, and destroying ivy during a step cancels at most one of
 * them. When the board is idle, the coroutine runs TrySpawnOrGrow once per pending growth. That
 * method maps ivy on a grid, gathers ivy cells that can take an ivy block plus free neighbours
 * reachable without a wall, and picks up to two of them at random. The tracked ivy lists are
 * filled from grid contents on build and sector change, and from factory creation events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.JewelBay.Helpers;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.Scripts.Utils.MVVMUtils;
using UnityEngine;
using Random = UnityEngine.Random;

public class InGameIvyController : GridBuilderExtension
{
    /// <summary>
    /// Marker values in the checking grid, where 0 means no ivy. An ivy block overwrites an ivy
    /// cell mark because blocks are scanned after cells.
    /// </summary>
    private const int IVY_CELL = 1;
    private const int IVY_BLOCK = 2;
    /// <summary>
    /// Upper limit on spawns in a single TrySpawnOrGrow call.
    /// </summary>
    private const int ACTIONS_PER_MOVE = 2;
    private ShuffleInGameCycleController inGameCycleController;
    private IvyBlockModel ivyBlockModel;
    private IvyCellModel ivyCellModel;
    private ConveyerController conveyerController;
    private BlockFactoryController blockFactoryController;
    private CellFactoryController cellFactoryController;
    private List<Block> ivyBlocks = new List<Block>();
    private List<Cell> ivyCells = new List<Cell>();
    private int finishStep = 0;
    private bool damagedIvyOnStep = false;
    /// <summary>
    /// The four orthogonal neighbour offsets. TrySpawnOrGrow adds X to the row and Y to the column,
    /// which is harmless here because the set is symmetric.
    /// </summary>
    private readonly List<InGamePlagueController.Position> positions = new List<InGamePlagueController.Position>()
    {
        new InGamePlagueController.Position(1, 0),
        new InGamePlagueController.Position(-1, 0),
        new InGamePlagueController.Position(0, 1),
        new InGamePlagueController.Position(0, -1)
    };

    /// <summary>
    /// Block views that stop ivy from growing onto a free position. HasDeprecatedSpawnBlock checks
    /// every block in the decorator chain against this set.
    /// </summary>
    private readonly HashSet<string> ivyNotSpawnHash = new HashSet<string>()
    {
        "jb_plague",
        "jb_plagueEmitter",
        "jb_box",
        "jb_box1",
        "jb_box2",
        "jb_box3",
        "jb_box4",
        "jb_box5",
        "jb_box",
        "blue_box_1",
        "blue_box_2",
        "blue_box_3",
        "red_box_1",
        "red_box_2",
        "red_box_3",
        "green_box_1",
        "green_box_2",
        "green_box_3",
        "yellow_box_1",
        "yellow_box_2",
        "yellow_box_3",
        "purple_box_1",
        "purple_box_2",
        "purple_box_3",
        "orange_box_1",
        "orange_box_2",
        "orange_box_3",
        "jb_chain1",
        "jb_chain2",
        "jb_chain3",
        "fireflyJar",
        "rockBlockView1",
        "rockBlockView2",
        "rockBlockView3",
        "earthBlockView",
        "emeraldBlockView",
        "jb_thing1",
        "jb_thing2",
        "jb_thing3",
        "jb_thing4",
        "jb_thing5",
        "iceBlock1",
        "iceBlock2",
        "torvorio_bucket",
        "jellyBlockView",
        "pearl",
        "pearl2",
        "basketBottomRight",
        "basketBottomLeft",
        "basketTopRight",
        "basketTopLeft",
        "surpriseBlockView",
        "towelRollBlockView",
        "statueBlockView1",
        "statueBlockView2",
        "statueBlockView3",
        "ivyBlockView",
        "ivyCellView"
    };

    #region Build

    public override IEnumerator Build(InGameModel inGame)
    {
        inGameCycleController = (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
        inGameCycleController.FinishStepEvent += FinishStep;
        // Tracking and factory subscriptions wait until the grid raises BuildComplete.
        grid.BuildComplete += OnGridBuildCompleted;

        ivyBlockModel = inGameCycleController.BlockModelBank.GetModelByPredicate(bm => bm is IvyBlockModel) as IvyBlockModel;
        ivyCellModel =
            inGameCycleController.CellModelBank.GetModelByPredicate(bm => bm is IvyCellModel) as IvyCellModel;
        conveyerController = (ConveyerController)SceneComponentProvider.GetComponent(typeof(ConveyerController));
        // Growth is run from this coroutine rather than from FinishStep, so it waits until the
        // board is idle.
        StartCoroutine(SpawnChecker());
        yield break;
    }

    private IEnumerator SpawnChecker()
    {
        while (true)
        {
            yield return null;
            // Each pass waits one frame and skips while nothing is pending or the cycle controller
            // reports activity. It then waits one more frame and checks activity again before
            // growing.
            if (finishStep == 0 || inGameCycleController.IsSomethingHappening()) continue;
            yield return null;
            if (ivyBlocks.Count == 0 && ivyCells.Count == 0)
            {
                // With no ivy tracked, pending growths are discarded, so ivy never appears on a
                // board that has none.
                finishStep = 0;
                continue;
            }
            if (!inGameCycleController.IsSomethingHappening())
            {
                // Example: two steps finished during one cascade leave finishStep at 2, which
                // gives two growth calls and up to four spawns.
                for (int i = 0; i < finishStep; i++)
                    TrySpawnOrGrow();
                finishStep = 0;
            } else continue;
        }
    }

    #endregion

    #region Subscribe to new additions

    private void SubscribeOnFactory()
    {
        blockFactoryController = SceneComponentProvider.GetComponent(typeof(BlockFactoryController)) as BlockFactoryController;
        cellFactoryController = SceneComponentProvider.GetComponent(typeof(CellFactoryController)) as CellFactoryController;
        blockFactoryController.onCreateBlockEvent += OnBlockCreated;
        cellFactoryController.onCellCreateEvent += OnCellCreatedEvent;
    }

    private void OnCellCreatedEvent(Cell cell)
    {
        if (cell.cellModel is IvyCellModel)
        {
            ivyCells.Add(cell);
            // Existing ivy found by the grid scans also comes through here, so the lists cover
            // both placed and factory-created ivy.
            cell.DestroyEventHandler += CellDestroyed;
        }
    }

    private void CellDestroyed(Cell cell)
    {
        cell.DestroyEventHandler -= CellDestroyed;
        ivyCells.Remove(cell);
        // The decrement runs through CoroutineRunner with a delay of 1. The damagedIvyOnStep flag
        // limits it to one cancelled growth per step, however many ivy pieces are destroyed.
        CoroutineRunner.Instance.DelayedCall(() =>
        {
            if (finishStep > 0 && !damagedIvyOnStep)
            {
                finishStep--;
                damagedIvyOnStep = true;
            }
        }, 1);
    }

    private void OnBlockCreated(Block block)
    {
        if (block.blockModel is IvyBlockModel)
        {
            ivyBlocks.Add(block);
            block.destroyEventHandler += BlockDestroyed;
        }
    }

    private void BlockDestroyed(Block block, bool isSilent)
    {
        block.destroyEventHandler -= BlockDestroyed;
        ivyBlocks.Remove(block);
        // Same cancellation rule as for ivy cells, so destroying an ivy cell and an ivy block in
        // one step cancels only one growth.
        CoroutineRunner.Instance.DelayedCall(() =>
        {
            if (finishStep > 0 && !damagedIvyOnStep)
            {
                finishStep--;
                damagedIvyOnStep = true;
            }
        }, 1);
    }

    #endregion
    #region SpawnOrGrow

    public void TrySpawnOrGrow()
    {
        #region populate the check grid with cell positions which contain ivy

        // Indexed [column, row] over the grid's width and height. It is rebuilt on every call from
        // the live grid, so it reflects ivy that the tracked lists may no longer match.
        var checkingGrid = new int[grid.width, grid.height];
        for (int i = 0; i < grid.width; i++)
        {
            for (int j = 0; j < grid.height; j++)
            {
                var cellPos = grid[i, j];
                checkingGrid[i, j] = 0;
                if (cellPos == null || cellPos.cell == null) continue;
                for (Cell c = cellPos.cell; c != null; c = c.decoratedCell)
                {
                    if (c.cellModel is IvyCellModel)
                        checkingGrid[i, j] = IVY_CELL;
                }
                for (Block b = cellPos.cell.block; b != null; b = b.decoratedBlock)
                {
                    if (b.blockModel is IvyBlockModel)
                        checkingGrid[i, j] = IVY_BLOCK;
                }
            }
        }

        #endregion

        var destinations = new List<CellPosition>();
        for (int i = 0; i < ivyCells.Count; i++)
        {
            if (ivyCells[i].cellPosition == null)
                continue;
            var j = ivyCells[i].cellPosition.currentSectorLocalCol;
            var k = ivyCells[i].cellPosition.currentSectorLocalRow;
            // -1 marks a cell outside the current sector, which cannot be used as a destination.
            if (j == -1 || k == -1) continue;
            // check, if the cell is still there
            if (checkingGrid[j, k] == IVY_CELL && ivyCells[i].block != null)
                destinations.Add(ivyCells[i].cellPosition);
        }

        for (int x = 0; x < grid.width; x++)
        {
            for (int y = 0; y < grid.height; y++)
            {
                // Positions that already hold ivy are skipped, so this loop only adds free
                // positions next to ivy.
                if (checkingGrid[x, y] > 0) continue;
                CellPosition currentCellPosition = grid[x,y];
                bool isWalled = false;
                for (int i = 0; i < 4; i++)
                {
                    var destinationY = y + positions[i].X;
                    var destinationX = x + positions[i].Y;
                    if (destinationY < 0
                        || destinationY >= grid.height
                        || destinationX < 0
                        || destinationX >= grid.width)
                        continue;
                    // isWalled becomes true when some neighbour holds ivy and IsWall reports no
                    // wall between the two positions.
                    if (checkingGrid[destinationX, destinationY] > 0 && // check surroundings of only possible destinations
                        !InGamePlagueController.IsWall(x, y, currentCellPosition, destinationX, destinationY, grid[destinationX, destinationY]))
                    {
                        isWalled = true;
                        break;
                    }
                }
                // The position must still have a cell and a block, and no block in its chain may
                // have a view from ivyNotSpawnHash.
                if (isWalled && currentCellPosition != null
                    && currentCellPosition.cell != null) // check, if the cell is deleted, but link isn't destroyed
                    if (currentCellPosition.cell.block != null
                        && !HasDeprecatedSpawnBlock(currentCellPosition)) // check if the spawn position holds a block ivy can't grow over
                        destinations.Add(currentCellPosition);
            }
        }

        int maxSpawnCount = ACTIONS_PER_MOVE;
        // Ivy cells are listed before free positions, so a coin-flip reversal keeps the sampling
        // below from always scanning the same kind first.
        if (Random.Range(0, 1f) > 0.5f)
            destinations.Reverse();
        for (var i = 0; i < destinations.Count && maxSpawnCount > 0; i++)
        {
            // Same selection rule as in the arising generator. Example: with 5 destinations and a
            // quota of 2, the first one is taken with probability 2/5.
            if (Random.Range(float.Epsilon, 1) < (float)maxSpawnCount / (destinations.Count - i))
            {
                maxSpawnCount--;
                // An existing ivy cell is upgraded with an ivy block, and a free position gets an
                // ivy cell.
                if (checkingGrid[destinations[i].currentSectorLocalCol, destinations[i].currentSectorLocalRow] == IVY_CELL)
                    SpawnIvyBlockTo(destinations[i]);
                else
                    SpawnIvyCellTo(destinations[i]);
            }
        }
    }

    #endregion

    private void OnGridBuildCompleted()
    {
        SubscribeOnEverythingExisting();
        SubscribeOnFactory();
        // A sector change rescans the new sector's positions, so ivy already present there is
        // tracked too.
        grid.GridSectorChanged += SubscribeOnEverythingExisting;
    }

    private void SubscribeOnEverythingExisting()
    {
        var list = grid.currentSector.allCellPositionList;
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if (list[i].cell == null) continue;
            for (Cell cell = list[i].cell; cell != null; cell = cell.decoratedCell)
            {
                OnCellCreatedEvent(cell);
            }
            for (Block b = list[i].cell.block; b != null; b = b.decoratedBlock)
            {
                OnBlockCreated(b);
            }
        }
    }

    private void FinishStep(AbstractInGameCycleController.UserIntervention intervention)
    {
        // Steps after the game result is decided, and boost uses, add no growth. Any other step
        // adds one and allows a new cancellation.
        if (inGameCycleController.CurrentGameResult != AbstractInGameCycleController.GameResult.unknown
            || intervention == AbstractInGameCycleController.UserIntervention.boostUsing) return;
        finishStep++;
        damagedIvyOnStep = false;
    }

    private bool HasDeprecatedSpawnBlock(CellPosition cellPos)
    {
        bool result = false;
        for (Block b = cellPos.cell.block; b != null; b = b.decoratedBlock)
        {
            if (ivyNotSpawnHash.Contains(b.blockModel.View))
            {
                result = true;
                break;
            }
        }
        return result;
    }

    private Cell SpawnIvyCellTo(CellPosition cp)
    {
        // onSpawn is set as cp.cell's decoration, and the value that call returns is then set as
        // onSpawn's own decoration, so onSpawn sits directly under cp.cell in the chain.
        var onSpawn = cellFactoryController.createCell(ivyCellModel);
        var localDecoration = cp.cell.SetDecoratedCell(onSpawn);
        onSpawn.SetDecoratedCell(localDecoration);
        return onSpawn;
    }

    private Block SpawnIvyBlockTo(CellPosition cp)
    {
        var block = blockFactoryController.createBlock(ivyBlockModel);
        // The block's position is set before GridOperationsHelper.InsertBlock places it at cp.
        block.cellPosition = cp;
        GridOperationsHelper.InsertBlock(cp, block, null);
        return block;
    }
}
