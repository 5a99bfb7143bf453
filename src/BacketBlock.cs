/*
 * Turns neighbouring blocks into a configured block on a step period, but only after this block
 * has been damaged once. The model supplies the period, the starting counter and the drop count.
 * BankChanged resolves the block to create, and the set of target ids from the masks, once the
 * model bank exists. After each finished grid-modifying step of an undecided game, the counter
 * advances. When it wraps to zero, Drop replaces up to the drop count of neighbours whose block id
 * is a target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.JewelBay.Helpers;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.Utils.MVVMUtils;
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;

public class BacketBlock : Block
{
    public InGameGrid _grid;
    public List<BlockModelComparsionMaskProvider> _blockTargetFilterMasks;
    public List<BlockModel> _targetBlocks;
    public BlockModelProvider _createdBlock;
    public GridOperationsHelper _gridOperations;
    public ModelBankProvider _blocksModelBankProvider;
    public BlockFactoryController _blockFactoryController;
    /// <summary>
    /// Ids of the blocks that may be replaced, filled from _targetBlocks and
    /// _blockTargetFilterMasks by GridOperationsHelper.GetBlocksByMask.
    /// </summary>
    protected HashSet<int> _targetBlocksIds = new HashSet<int>();

    #region Fields

    public AbstractInGameCycleController _inGameCycleController => (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
    // period of iterations, which blocks genarates on
    public int Period { get; set; }

    public int Step { get; set; }

    public int GenerationItemsCount { get; set; }

    private BucketBlockModel _bucketBlockModel;
    private bool _isDamaged;
    private BlockModel _blockModel;
    #endregion

    public override void setBlockModel(BlockModel blockModel)
    {
        base.setBlockModel(blockModel);
        _bucketBlockModel = (BucketBlockModel)blockModel;

        Period = _bucketBlockModel.Period;
        // The counter starts from the model's value, so the first drop can come early: with Period
        // 3 and a start of 2, the first qualifying step wraps to 0 and drops.
        Step = _bucketBlockModel.StartGenerationCounterValue;
        GenerationItemsCount = _bucketBlockModel.DropCount;
    }

    protected virtual void BankChanged(ModelBankProvider modelBankProvider, ModelBank modelBank)
    {
        var m = modelBankProvider.modelBank as BlockModelBank;
        // The block created on each drop is looked up in the bank from _createdBlock's model.
        _blockModel = m.getModelFromBank(_createdBlock.Model) as BlockModel;
        _targetBlocksIds = GridOperationsHelper.GetBlocksByMask(m, _targetBlocks, _blockTargetFilterMasks);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        _inGameCycleController.FinishStepEvent += OnFinishStepEvent;

        if (_blocksModelBankProvider.modelBank == null)
        {
            _blocksModelBankProvider.modelBankChangedEvent += BankChanged;
            return;
        }

        BankChanged(_blocksModelBankProvider, null);
    }

    protected override void OnDisable()
    {
        if (_blocksModelBankProvider != null)
        {
            _blocksModelBankProvider.modelBankChangedEvent -= BankChanged;
        }

        if (_inGameCycleController != null)
        {
            _inGameCycleController.FinishStepEvent -= OnFinishStepEvent;
        }

        base.OnDisable();
    }

    protected override void onDamage(bool makeCarpet = false)
    {
        // Once set, the flag stays true, so every later step counts; base gets false, so damage
        // here never asks for carpet.
        _isDamaged = true;
        base.onDamage(false);
    }
    
    protected virtual void OnFinishStepEvent(AbstractInGameCycleController.UserIntervention intervention)
    {
        if (_inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.unknown &&
            intervention == AbstractInGameCycleController.UserIntervention.gridModification &&
            _isDamaged)
        {
            // With Period 3 and Step 0 the counter goes 1, 2, 0, so a drop happens on every third
            // qualifying step.
            Step = (Step + 1) % Period;
            if (Step == 0)
            {
                Drop(cellPosition, _targetBlocksIds);
            }
        }
    }

    private void Drop(CellPosition sourceCellPosition, HashSet<int> availableBlocks)
    {
        int cellsCount;
        var cellPositions =  _grid.GetNeighbourCellPositions(sourceCellPosition, out cellsCount);
        var dropped = 0;
        // Neighbours are visited in the order the grid returns them, and only the first cellsCount
        // entries are read; the loop stops once GenerationItemsCount cells have been replaced.
        for (int i = 0; i < cellsCount; i++)
        {
            var cellPosition = cellPositions[i];
            if(dropped >=  GenerationItemsCount) return;
            if (availableBlocks.Contains(cellPosition.cell.block.blockModel.Id))
            {
                dropped++;
                // The target cell's whole block stack is cleaned before the new block is set.
                GridOperationsHelper.CleanUpBlockStack(cellPosition);
                var createdBlock = _blockFactoryController.createBlock(_blockModel);
                cellPosition.cell.SetBlock(createdBlock);
            }
        }
    }
}
