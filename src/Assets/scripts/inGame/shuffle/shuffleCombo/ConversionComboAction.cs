/*
 * Replaces blocks at the target cells. With special conversion rules, one rule is picked at random
 * for each cell and builds the new blocks from that cell's current stack. Otherwise a block of
 * targetBlockModel is placed wherever the existing block's View differs. Conversion happens at
 * once with no effect, on the single effect's apply signal, or per target as a separate effect
 * reports it. OnAllConverted is the finishing hook; here it just completes.
 */
using System.Collections.Generic;
using Assets.scripts.inGame;
using Assets.scripts.inGame.shuffle;

namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public class ConversionComboAction : AbstractComboAction
    {
        protected AbstractBlockSetter blockSetter;
        protected BlockModel targetBlockModel;
        protected SpecialConversionRule[] specialConversions;


        public ConversionComboAction(BlockModel targetBlockModel, SpecialConversionRule[] specialConversions, AbstractBlockSetter blockSetter, CellPosition[] targets, AbstractComboEffect effect, float startDelay)
            :base(targets, effect, startDelay)
        {
            this.specialConversions = specialConversions;
            this.blockSetter = blockSetter;
            this.targetBlockModel = targetBlockModel;
        }
        public override void ApplyAction()
        {
            ConvertAll();
        }

        protected override void StartNoEffect()
        {
            base.StartNoEffect();
            ConvertAll();
            OnAllConverted();
        }
        protected override void CompleteOnSingleEffect()
        {
            base.CompleteOnSingleEffect();
            OnAllConverted();
        }
        protected override void CompleteOnSeparateEffect()
        {
            base.CompleteOnSeparateEffect();
            OnAllConverted();
        }

        protected void ConvertAll()
        {
            for (int i = 0; i < Targets.Length; i++)
            {
                TryConvertCellPos(Targets[i]);
            }
        }
        protected virtual void TryConvertCellPos(CellPosition cellPos)
        {
            // Cells holding a MagicCandyBlock are never converted by this method.
            if (cellPos != null && cellPos.cell != null && !(cellPos.cell.block is MagicCandyBlock))
            {
                // The random pick is made separately for each cell, so neighbouring cells can
                // receive different rules.
                if (specialConversions != null && specialConversions.Length > 0)
                    blockSetter.setBlocks(specialConversions[RNGesus.GetRandomIndex(specialConversions)].generationRule.createBlocks(cellPos.cell.BlockStack), cellPos);
                else
                {
                    // Skips empty cells and blocks whose View already matches, so those blocks are
                    // not replaced.
                    if (cellPos != null && cellPos.cell != null && cellPos.cell.block != null && cellPos.cell.block.blockModel.View != targetBlockModel.View)
                    {
                        blockSetter.setBlocks(new List<Block>() { BlockFactory.createBlock(targetBlockModel) }, cellPos);
                    }
                }
            }
        }


        /// <summary>
        /// Converts each cell as the separate effect reaches it instead of all at once.
        /// </summary>
        protected override void OnTargetEffectCompleted(GenericSeparateComboEffect<CellPosition> comboEffect, CellPosition cellPos)
        {
            TryConvertCellPos(cellPos);
        }

        protected virtual void OnAllConverted()
        {
            CompleteAction();
        }
    }
}
