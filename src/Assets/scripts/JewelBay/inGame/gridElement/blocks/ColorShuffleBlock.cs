/*
 * Periodically replaces the block under this one with a different block from a configured set of
 * ids. The model supplies the period and the ids. BankChanged turns the ids into block models once
 * the model bank exists, either at once or from the bank's change event. After each finished step
 * that modified the grid while the game is still undecided, a counter decides whether to shuffle.
 * A shuffle locks the cell, and a coroutine later swaps the decorated block and unlocks the cell.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using System;

namespace Assets.Scripts.JewelBay.inGame.gridElement.blocks
{
    public class ColorShuffleBlock : Block
    {
        public BlockFactoryController BlockFactory;
        /// <summary>
        /// Seconds to wait before the swap; zero or less swaps on the coroutine's first run.
        /// </summary>
        public float blockSetterDelay = 0;

        /// <summary>
        /// Resolves the cycle controller as a ShuffleInGameCycleController on every access.
        /// </summary>
        public AbstractInGameCycleController InGameCycleController => (ShuffleInGameCycleController) SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
        public ModelBankProvider BlocksModelBankProvider => (BlockModelBankProvider)SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider));

        private int _period = 0;
        private int _stepCounter = 0;
        private List<BlockModel> _generatedBlocks = new List<BlockModel>();
        /// <summary>
        /// Model ids are kept as a set, so duplicates collapse and _generatedBlocks holds one model
        /// per distinct id.
        /// </summary>
        private HashSet<int> _availableBlocks = new HashSet<int>();


        public override void setBlockModel(BlockModel blockModel)
        {
            base.setBlockModel(blockModel);
            var m = ((ColorShuffleBlockModel) blockModel);

            // A period of zero or below becomes 1, which means a shuffle on every qualifying step.
            _period = m.ColorShufflePeriod <= 0?1:m.ColorShufflePeriod;
            _availableBlocks = new HashSet<int>(m.AvailableBlocks);

            BankChanged(BlocksModelBankProvider, null);
        }

        protected void Start()
        {
            InGameCycleController.FinishStepEvent += OnFinishStepEvent;

            if (BlocksModelBankProvider.modelBank == null)
            {
                BlocksModelBankProvider.modelBankChangedEvent += BankChanged;
                return;
            }

            BankChanged(BlocksModelBankProvider, null);
        }

        private void BankChanged(ModelBankProvider modelBankProvider, ModelBank modelBank)
        {
            
            // setBlockModel can call this before the bank is loaded; it then does nothing, and the
            // modelBankChangedEvent subscription made in Start fills the list later.
            if (modelBankProvider == null || modelBankProvider.modelBank == null || _availableBlocks == null) return;
            _generatedBlocks.Clear();
            foreach (var availableBlock in _availableBlocks)
            {
                _generatedBlocks.Add(modelBankProvider.modelBank.getModelById(availableBlock) as BlockModel);
            }
            
        }

        protected void OnDestroy()
        {
            if (BlocksModelBankProvider != null)
            {
                BlocksModelBankProvider.modelBankChangedEvent -= BankChanged;
            }

            if (InGameCycleController != null)
            {
                InGameCycleController.FinishStepEvent -= OnFinishStepEvent;
            }
        }

        private void OnFinishStepEvent(AbstractInGameCycleController.UserIntervention intervention)
        {
            if (InGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.unknown &&
                intervention == AbstractInGameCycleController.UserIntervention.gridModification)
            {
                // With a period of 3 the counter goes 0, 1, 2 and then wraps to 0, so shuffles
                // happen on the first, fourth and seventh qualifying steps.
                _stepCounter = _period == 0 ? 0 : _stepCounter % _period;

                if (_stepCounter == 0)
                {
                    ShuffleBlock();
                }

                _stepCounter += 1;
            }
        }

        private void ShuffleBlock()
        {
            if(cellPosition == null || cellPosition.IsLock) return;
            // The block that gets swapped is the cell's last decorated block, and only when its id
            // is in the configured set.
            var srcBlock = cellPosition.cell.GetLastDecoratedBlock();
            if (!_availableBlocks.Contains(srcBlock.blockModel.Id)) return;

            // The current id is left out so that a shuffle always changes the block; if no other
            // id remains, nothing happens.
            var generatedBlockFiltered = new List<BlockModel>();
            for (int i = 0; i < _generatedBlocks.Count; i++)
            {
                var generatedBlock = _generatedBlocks[i];

                if (generatedBlock.Id != srcBlock.blockModel.Id)
                {
                    generatedBlockFiltered.Add(generatedBlock);
                }
            }

            // Only the first element returned for a request of one is used.
            var dstBlock = CDRandom.GetRandomElements(1, generatedBlockFiltered.ToArray());

            BlockModel availableBlock = null;
            foreach (var dstBlockModel in dstBlock)
            {                
                availableBlock = dstBlockModel;
                break;
            }

            if(availableBlock == null) return;

            // The cell stays locked until SetBlock finishes, and a locked cell skips further
            // shuffles.
            cellPosition.IsLock = true;
            StartCoroutine(SetBlock(availableBlock, cellPosition, srcBlock));
            OnBlockDataChanged();
        }

        private IEnumerator SetBlock(BlockModel dstBlock, CellPosition myCellPosition, Block srcBlock)
        {
            if (blockSetterDelay > 0)
            {
                yield return new WaitForSeconds(blockSetterDelay);
            }

            var createdBlock =  BlockFactory.createBlock(dstBlock);
            // The new block takes the old one's place in its decorator before the old one is
            // destroyed.
            myCellPosition.cell.GetBlockDecorator(srcBlock).setDecoratedBlock(createdBlock);
            srcBlock.destroySelf(false);
            myCellPosition.IsLock = false;
        }
    }
}
