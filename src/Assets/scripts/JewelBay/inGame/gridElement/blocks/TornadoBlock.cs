/*
 * Movable block that leaves a newly created block on each cell it moves off. Every left block is
 * tracked with a countdown that starts at DestroyPeriod and drops once per move. When the
 * countdown is found at zero or below, the block is destroyed. Blocks destroyed by other means
 * unsubscribe and leave the tracking table through OnCreatedBlockDestroyed.
 */
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame;
using Assets.scripts.JewelBay.inGame.gridElement.blocks;
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.JewelBay.inGame.gridElement.blocks
{
    public class TornadoBlock : MovableBlock
    {
        [SerializeField]
        BlockFactoryController BlockFactoryController;

        [SerializeField]
        BlockModelProvider _generatedBlockModelProvider;

        [SerializeField]
        int DestroyPeriod;

        [SerializeField]
        AbstractBlockSetter blockSetter;

        TornadoBlockModel _tornadoBlockModel;
        BlockModel _generatedBlockModel;
        /// <summary>
        /// Each created block mapped to the moves left before it is destroyed.
        /// </summary>
        Dictionary<Block, int> _createdBlocks = new Dictionary<Block, int>();

        public override void setBlockModel(BlockModel blockModel)
        {
            _createdBlocks.Clear();
            // Set before the base call because BankChanged returns early while this model is null.
            _tornadoBlockModel = (TornadoBlockModel)blockModel;
            base.setBlockModel(blockModel);
        }

        protected override void ApplyMoving()
        {
            // Captured before the base moves the block, so the new block goes onto the cell just
            // left.
            var previousCellPosition = cellPosition;
            base.ApplyMoving();
            var label = BlockFactoryController.createBlock(_generatedBlockModel);
            // A left block destroyed by something else is forgotten, so the factory may hand the
            // same block out again.
            _createdBlocks.Add(label, DestroyPeriod);
            label.destroyEventHandler += OnCreatedBlockDestroyed;
            blockSetter.setBlocks(new List<Block> { label }, previousCellPosition);
            // The countdown also runs on the move that created the block. With DestroyPeriod 2 it
            // goes 2 to 1 on that move and 1 to 0 on the next, and the block is destroyed on the
            // move after that.
            UpdateCreatedBlocks();
        }

        private void OnCreatedBlockDestroyed(Block block, bool isSilent)
        {
            block.destroyEventHandler -= OnCreatedBlockDestroyed;
            _createdBlocks.Remove(block);
        }

        protected override void BankChanged(ModelBankProvider modelBankProvider, ModelBank modelBank)
        {
            if(modelBankProvider == null || modelBankProvider.modelBank == null || _tornadoBlockModel == null)
            {
                return;
            }

            _generatedBlockModel = modelBankProvider.modelBank.getModelFromBank(_generatedBlockModelProvider.Model) as BlockModel;
            
            base.BankChanged(modelBankProvider, modelBank);
        }

        private void UpdateCreatedBlocks()
        {
            var destroyBlockList = new List<Block>();

            // Keys are copied because values are assigned inside the loop.
            List<Block> keys = new List<Block>(_createdBlocks.Keys);
            foreach (Block key in keys)
            {
                if(_createdBlocks[key] <= 0)
                {
                    destroyBlockList.Add(key);
                }

                // Blocks already chosen for destruction are decremented too, but they are removed
                // below.
                _createdBlocks[key] = _createdBlocks[key] - 1;
            }

            foreach (var key in destroyBlockList)
            {
                // Each block is taken out of the table before destroySelf is called with true.
                _createdBlocks.Remove(key);
                key.destroySelf(true);
            }
        }
    }
}
