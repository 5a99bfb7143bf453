/*
 * Movable block whose moves are taken one step at a time. BankChanged rebuilds the ids of blocks
 * it may move, and ApplyMoving rolls a distance, walks that many single steps and moves the block
 * from the first to the last position reached.
 */
using Assets.scripts.inGame;
using Assets.scripts.JewelBay.inGame.gridElement.blocks;
using UnityEngine;

namespace Assets.Scripts.JewelBay.inGame.gridElement.blocks
{
    public class IterationMovableBlock : MovableBlock
    {
        protected override void BankChanged(ModelBankProvider modelBankProvider, ModelBank modelBank)
        {
            var blockModelBank = modelBankProvider.modelBank as BlockModelBank;
            if (blockModelBank == null)
            {
                return;
            }

            _validMovableBlocksIds.Clear();
            for (int i = 0; i < _supportedMovableBlocks.Count; i++)
            {
                // The mask for supported block i is taken from the same index. When the list is
                // absent, too short or holds null there, null is passed instead.
                var mask = _blockModelComparsionMasks == null || _blockModelComparsionMasks.Count - 1 < i || _blockModelComparsionMasks[i] == null
                    ? null
                    : (BlockModelComparsionMask)_blockModelComparsionMasks[i].GetModel(typeof(BlockModelComparsionMask));
                var blockModels = blockModelBank.GetBlockModelsFromBank(_supportedMovableBlocks[i], mask);
                for (int j = 0; j < blockModels.Count; j++)
                {
                    _validMovableBlocksIds.Add((blockModels[j] as BlockModel).Id);
                }
            }
        }

        protected override void ApplyMoving()
        {
            if (cellPosition == null)
            {
                DebugConsole.Log("Whoops current cellPosition is null", this, LogType.Error, true);
                return;
            }

            var distance = RollSpeed();

            // The path begins with the current position. With a rolled distance of 2 and two
            // non-null steps, it ends with three entries.
            _path.Add(cellPosition);
            var nextStep = cellPosition;
            for (int i = 0; i < distance; i++)
            {
                // Each step is computed from the previous one, and a null step is left out of the
                // path.
                nextStep = CalculateStep(nextStep);
                if (nextStep != null)
                {
                    _path.Add(nextStep);
                }
            }

            // Moves only if at least one step was added and the end differs from the start.
            if (_path.Count > 1 && _path[_path.Count - 1] != _path[0])
            {
                MoveBlock(_path[0], _path[_path.Count - 1], _path[0].cell.block, this);
            }
        }
    }
}
