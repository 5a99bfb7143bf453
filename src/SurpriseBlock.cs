/*
 * On a non-silent destroy, picks a count from countProbabilities, and for each count picks a block
 * id from spawnProbabilities. Each spawn waits until the cycle controller reports nothing
 * happening. It then looks through shuffled unlocked positions. A bonus model goes into an empty
 * cell or over a basic colored block. Any other model is inserted onto a basic colored block that
 * has no ivy decoration. The first pass prefers positions with a teleport entry or at least two
 * occupied orthogonal neighbours. If that pass finds nothing, a second pass drops that rule.
 */
using System;
using Assets.modules.utils;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.JewelBay.Helpers;
using System.Collections;
using System.Collections.Generic;
using Assets.scripts.inGame;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Suprise block on exchange chess colour blocks and some bonus neighbors
/// </summary>
public class SurpriseBlock : Block
{
    private float[] countProbabilities;
    private float[] blockProbabilities;
    private int[] blocks;

    public BaseBlockSetter blockSetter;
    private BlockFactoryController BlockFactory;
    private CellPositionDamagingControllerFactory dmgControllerFactory;
    private BlockModelBankProvider provider;

    private InGameGrid gridCached;
    /// <summary>
    /// The grid is looked up on first use and cached after that.
    /// </summary>
    private InGameGrid grid
    {
        get
        {
            return gridCached ??
                   (gridCached = (InGameGrid) SceneComponentProvider.GetComponent(typeof(InGameGrid)));
        }
    }

    /// <summary>
    /// The controller is not cached; each access queries the scene provider again.
    /// </summary>
    private static ShuffleInGameCycleController InGameCycleController
    {
        get
        {
            return (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
        }
    }

    protected override void RegisterComponents()
    {
        base.RegisterComponents();

        BlockFactory = (BlockFactoryController)SceneComponentProvider.GetComponent(typeof(BlockFactoryController));
        dmgControllerFactory =
            (CellPositionDamagingControllerFactory)SceneComponentProvider.GetComponent(typeof(CellPositionDamagingControllerFactory));
        provider = (BlockModelBankProvider)SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider));
    }

    public override void setBlockModel(BlockModel blockModel)
    {
        base.setBlockModel(blockModel);

        SupriseBlockModel model = blockModel as SupriseBlockModel;
        // The block keeps the model's arrays, so later changes to those arrays are seen here.
        countProbabilities = model.countProbabilities;
        blockProbabilities = model.spawnProbabilities;
        blocks = model.spawningBlocks;
    }

    protected override void onDestroy(bool isSilent = false)
    {
        base.onDestroy(isSilent);

        // A silent destroy spawns nothing.
        if (isSilent) return;
        GenerateBlocks();
    }

    private void GenerateBlocks()
    {
        var random = UnityEngine.Random.Range(0.0f, 1.0f);
        float probabilitySum = 0f;

        int count = 0;
        // The count comes from cumulative sums. For example, with [0.5, 0.3, 0.2] and a random
        // value of 0.6, the sums are 0.5 and then 0.8, so count is 2. If the sums never reach the
        // random value, count stays 0 and nothing spawns.
        for (int i = 0; i < countProbabilities.Length; i++)
        {
            probabilitySum += countProbabilities[i];

            if (probabilitySum >= random)
            {
                count = i + 1;
                break;
            }
        }

        for (int i = 0; i < count; i++)
        {
            random = UnityEngine.Random.Range(0.0f, 1.0f);
            probabilitySum = 0.0f;

            // If the sums never reach the random value, id stays 0 and blocks[0] is spawned.
            int id = 0;
            for (int j = 0; j < blockProbabilities.Length; j++)
            {
                probabilitySum += blockProbabilities[j];

                if (probabilitySum >= random)
                {
                    id = j;
                    break;
                }
            }

            // Each spawn runs as its own coroutine on the shared runner, so spawns can finish in
            // any order.
            CoroutineRunner.Instance.StartCoroutine(SpawnCoroutine(blocks[id]));
        }
    }

    private bool ValidateCellPos(CellPosition cellPos)
    {
        // A position with a teleport entry passes without the neighbour check.
        if ((cellPos.teleportIn != null))
            return true;

        int neighbourCount;
        int count = 0;
        CellPosition[] poses = grid.GetOrthogonalNeighbourCellPositions(cellPos, out neighbourCount);

        for (int j = 0; j < neighbourCount; j++)
        {
            if (poses[j].cell != null)
                count += 1;
        }

        // At least two of the orthogonal neighbour positions must hold a cell.
        return count >= 2;
    }

    private void SpawnBlock(int id, bool singleCells=false)
    {
        var model = provider.modelBank.getModelById(id) as BlockModel;
        // The unlocked positions are shuffled, so the first acceptable position is a random one.
        var cellsList = Assets.Modules.utils.CDRandom.ShaffleArray<CellPosition>(grid.currentSector.unlockedCellPositionList);

        foreach (CellPosition cp in cellsList)
        {
            if ((cp != null) && (cp.cell != null) && (cellPosition != cp))
            {
                if ((singleCells || ValidateCellPos(cp)))
                {
                    // An empty cell accepts only a bonus model; other models move on to the next
                    // position.
                    if (cp.cell.block == null)
                    {
                        if (SupriseBlockModel.BONUS_HASH.Contains(model.View))
                        {
                            SpawnInto(cp, model);
                            return;
                        }
                    }
                    else
                    {
                        for (int j = 0; j < BlockModel.BASIC_COLORED_VIEWS.Length; j++)
                        {
                            if (BlockModel.BASIC_COLORED_VIEWS[j] == cp.cell.block.blockModel.View)
                            {
                                if (SupriseBlockModel.BONUS_HASH.Contains(model.View))
                                {
                                    SpawnInto(cp, model);
                                    return;
                                } 
                                else if ((cp.cell.decoratedCell != null) && (cp.cell.decoratedCell.cellModel is IvyCellModel))
                                {
                                    // An ivy-decorated cell blocks a non-bonus insert, and the
                                    // search moves on to the next position.
                                    break;
                                }
                                
                                SpawnOn(cp, model);
                                return;
                            }
                        }
                    }
                }
            }
        }
        // The retry with singleCells set drops the neighbour rule. It happens at most once, and if
        // it also finds nothing, no block is spawned.
        if (!singleCells)
        {
            SpawnBlock(id, true);
        }
    }

    private void SpawnInto(CellPosition cp, BlockModel model)
    {
        var newBlock = BlockFactory.createBlock(model);
        // SpawnInto places the new block at the position through blockSetter. SpawnOn inserts it
        // through GridOperationsHelper instead.
        blockSetter.setBlocks(new List<Block>(){ newBlock }, cp);
    }

    private void SpawnOn(CellPosition cp, BlockModel model)
    {
        var newBlock = BlockFactory.createBlock(model);
        GridOperationsHelper.InsertBlock(cp, newBlock);

        // A plague block's view is told to subscribe around its new position right after
        // insertion.
        if ((newBlock as PlagueBlock) != null)
        {
            ((newBlock.view as PlagueBlockView)).SetViews();
        }
    }

    private IEnumerator SpawnCoroutine(int id)
    {
        if (InGameCycleController == null)
        {
            yield break;
        }

        // The controller is fetched again on every frame of the wait, and the wait stops if it is
        // gone.
        while (InGameCycleController.IsSomethingHappening() == true)
        {
            yield return null;

            if (InGameCycleController == null)
            {
                yield break;
            }
        }

        // The coroutine runs on the shared runner, so it checks whether this block's Unity object
        // was destroyed during the wait.
        if (this == null)
        {
            yield break;
        }

        SpawnBlock(id);
    }
}
