/*
 * Places a label block on a random eligible block every Period-th grid-modifying step while the
 * game is still undecided. OnEnable subscribes to the cycle controller's step event and loads the
 * bank, either at once or on its change event. BankChanged resolves the block to create and the
 * set of block ids it may land on. Each placement raises the target amount of the matching
 * WinConditionGetSomeBlock by one and calls OnBlockDataChanged.
 */
using System.Collections.Generic;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.scripts.JewelBay.Helpers;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.JewelBay.inGame.gridElement.blocks
{
    public class LabelGeneratorBlock : Block
    {
        public int Period { get; set; }

        /// <summary>
        /// Looked up from the scene on every access and cast to ShuffleInGameCycleController.
        /// </summary>
        public AbstractInGameCycleController _inGameCycleController => (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
        /// <summary>
        /// Also looked up on every access, so each use in OnEnable and OnDisable queries the scene
        /// again.
        /// </summary>
        public ModelBankProvider BlocksModelBankProvider => (BlockModelBankProvider)SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider));

        public InGameGrid _grid;
        public List<BlockModel> _supportedBlocks;
        public List<BlockModelComparsionMaskProvider> _supportedBlocksFilterMasks;
        public BlockModelProvider _generatedBlock;
        public BlockFactoryController _blockFactory;
        public GridOperationsHelper _gridOperationsHelper;

        protected int _stepCounter;
        private LabelGeneratorBlockModel _labelGeneratorBlockModel;
        /// <summary>
        /// Ids of blocks a label may be placed on, replaced wholesale by BankChanged.
        /// </summary>
        protected HashSet<int> validBlocksIds = new HashSet<int>();
        protected List<Vector2> _availableDirections = new List<Vector2>();
        private BlockModel _createdBlock;
        /// <summary>
        /// Found lazily on the first qualifying step and cached from then on.
        /// </summary>
        WinConditionGetSomeBlock labelWinCondition;

        public override void setBlockModel(BlockModel blockModel)
        {
            base.setBlockModel(blockModel);
            _labelGeneratorBlockModel = (LabelGeneratorBlockModel)blockModel;
            // Period is copied from the model, so a later assignment to Period changes the
            // generation rate without touching the model.
            Period = _labelGeneratorBlockModel.Period;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _inGameCycleController.FinishStepEvent += OnFinishStepEvent;

            // Subscribes only when the bank is not loaded yet. Otherwise the bank is applied
            // immediately.
            if (BlocksModelBankProvider.modelBank == null)
            {
                BlocksModelBankProvider.modelBankChangedEvent += BankChanged;
            }
            else
            {
                BankChanged(BlocksModelBankProvider, null);
            }
        }

        protected override void OnDisable()
        {
            if (BlocksModelBankProvider != null)
            {
                // Removing a handler that was never added leaves the event unchanged, so this runs
                // whether or not OnEnable subscribed.
                BlocksModelBankProvider.modelBankChangedEvent -= BankChanged;
            }

            if (_inGameCycleController != null)
            {
                _inGameCycleController.FinishStepEvent -= OnFinishStepEvent;
            }
            base.OnDisable();
        }

        /// <summary>
        /// Sets _createdBlock, which GetLabelWinCondition needs, and the valid target ids.
        /// </summary>
        private void BankChanged(ModelBankProvider modelBankProvider, ModelBank modelBank)
        {
            var blockModelBank = modelBankProvider.modelBank as BlockModelBank;
            _createdBlock = blockModelBank.getModelFromBank(_generatedBlock.Model) as BlockModel;
            validBlocksIds = GridOperationsHelper.GetBlocksByMask(blockModelBank, _supportedBlocks, _supportedBlocksFilterMasks);
        }

        protected virtual void OnFinishStepEvent(AbstractInGameCycleController.UserIntervention intervention)
        {
            // Steps after the result is decided, or not caused by grid modification, neither count
            // nor generate.
            if (_inGameCycleController.CurrentGameResult != AbstractInGameCycleController.GameResult.unknown ||
                intervention != AbstractInGameCycleController.UserIntervention.gridModification)
                return;

            // While no matching win condition exists, the method returns before the counter, so
            // steps are not counted.
            if(labelWinCondition == null)
            {
                labelWinCondition = GetLabelWinCondition();
                if (labelWinCondition == null)
                {
                    Debug.LogWarning($"can not find block win condition!");
                    return;
                }
            }

            // With Period 3 the counter goes 1, 2, 0, so a block is made on every third step. A
            // Period of zero makes no blocks.
            if (Period == 0)
                return;
            _stepCounter = (_stepCounter + 1) % Period;
            if (_stepCounter != 0)
                return;

            // The counter has already wrapped to 0 here, so a step with no sector loses this
            // generation rather than deferring it.
            if (_grid.currentSector == null)
            {
                return;
            }

            var cellPositions = _grid.currentSector.unlockedCellPositionList;
            var availbleCellPositions = new List<CellPosition>();
            // Collects every unlocked position whose cell holds a block whose model id is in
            // validBlocksIds.
            for (var i = cellPositions.Count - 1; i >= 0; i--)
            {
                var cellPosition = cellPositions[i];
                if(cellPosition != null && cellPosition.cell != null && cellPosition.cell.block != null && validBlocksIds.Contains(cellPosition.cell.block.blockModel.Id))
                {
                    availbleCellPositions.Add(cellPosition);
                }
            }

            if (availbleCellPositions.Count == 0)
                return;

            var randomCellArray = availbleCellPositions.ToArray();
            // One random position is drawn and read as rnd[0].
            var rnd = CDRandom.GetRandomElements(1, randomCellArray);

            var label = _blockFactory.createBlock(_createdBlock);

            GridOperationsHelper.InsertBlock(rnd[0], label);
            // Each placed label adds one to the amount the player must collect.
            labelWinCondition.IncreaseTargetAmount(1);
            OnBlockDataChanged();
        }

        /// <summary>
        /// Returns the first WinConditionGetSomeBlock whose target block id equals the created
        /// block's id, or null if there is none.
        /// </summary>
        private WinConditionGetSomeBlock GetLabelWinCondition()
        {
            var list = _inGameCycleController.CurrentWinConditions;
            for (int i = 0; i < list.Count; i++)
            {
                var winCond = list[i] as WinConditionGetSomeBlock;
                if(winCond == null)
                    continue;

                var model = (BlockWinConditionModel)winCond.winConditionModel;
                if (model.TargetBlock != _createdBlock.Id)
                    continue;

                return winCond;
            }
            return null;
        }
    }
}
