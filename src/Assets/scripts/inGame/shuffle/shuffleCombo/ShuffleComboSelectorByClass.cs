/*
 * Matches swapped blocks by runtime class. Each inspector enum value becomes an ExtendedType that
 * holds a block type and a linkability flag. GetRequiredBlock searches a block and the blocks it
 * decorates for the first one that is an instance of any type in the set. The generic base then
 * decides which side is the target and which is the other.
 */
using System;
using System.Collections.Generic;
namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    /// <summary>
    /// ExtendedType does not override equality, so the hash sets compare entries by reference and a
    /// repeated enum value adds a second entry.
    /// </summary>
    public class ExtendedType
    {
        public Type t;
        public bool allowNotLinkable;
    }

    public class ShuffleComboSelectorByClass : GenericShuffleComboSelector<ExtendedType>
    {
        public enum BlockTypesEnum
        {
            anyBlock,
            multiColorBlock,
            anyMagicCandyBlock,
            anyLineBlock,
            helperBlock,
            bombBlock,
            anyLinkableBlock
        }

        public BlockTypesEnum[] blockTypes1;
        public BlockTypesEnum[] blockTypes2;

        protected override Block GetRequiredBlock(Block b, HashSet<ExtendedType> hs)
        {
            while (b != null)
            {
                foreach (ExtendedType et in hs)
                {
                    Type t = et.t;
                    if (t.IsInstanceOfType(b))
                    {
                        if (t != typeof(Block))
                        {
                            return b;
                        }
                        // t == typeof(Block) 
                        if (et.allowNotLinkable)
                        {
                            return b;
                        }
                        // A plain Block entry with allowNotLinkable false accepts a block with a
                        // nonzero linkBit or a MagicCandyBlock. Otherwise the next set entry is
                        // tried, and then the inner block.
                        if (b.linkBit != 0 || b is MagicCandyBlock)
                        {
                            return b;
                        }
                    }
                }
                // Steps one decorator level inward, so an outer wrapper that matches wins over the
                // block it decorates.
                b = b.decoratedBlock;
            }
            return null;
        }

        protected override void InitHashSets()
        {
            base.InitHashSets();
            for (int i = 0; i < blockTypes1.Length; ++i)
            {
                ExtendedType et = GetTypeByEnum(blockTypes1[i]);
                if (et != null)
                {
                    (requiredHashSet1).Add(et);
                }
            }
            for (int i = 0; i < blockTypes2.Length; ++i)
            {
                ExtendedType et = GetTypeByEnum(blockTypes2[i]);
                if (et != null)
                {
                    (requiredHashSet2).Add(et);
                }
            }
        }

        /// <summary>
        /// anyBlock and anyLinkableBlock both map to Block and differ only in allowNotLinkable.
        /// Every other value maps to a subclass, so its flag stays true and has no effect. Example:
        /// anyLinkableBlock rejects a block with linkBit 0 unless that block is a MagicCandyBlock.
        /// </summary>
        protected static ExtendedType GetTypeByEnum(BlockTypesEnum t)
        {
            ExtendedType et = new ExtendedType();
            et.allowNotLinkable = true;
            switch (t)
            {
                case (BlockTypesEnum.anyBlock):
                    et.t = typeof(Block);
                    et.allowNotLinkable = true;
                    break;
                case (BlockTypesEnum.anyLineBlock):
                    et.t = typeof(StripMagicCandyBlock);
                    break;
                case (BlockTypesEnum.anyMagicCandyBlock):
                    et.t = typeof(MagicCandyBlock);
                    break;
                case (BlockTypesEnum.bombBlock):
                    et.t = typeof(BombBlock);
                    break;
                case (BlockTypesEnum.helperBlock):
                    et.t = typeof(Assets.Scripts.inGame.gridElement.blocks.behaviour.HelperBlock);
                    break;
                case (BlockTypesEnum.multiColorBlock):
                    et.t = typeof(Assets.Scripts.inGame.gridElement.blocks.behaviour.MulticolorBlock);
                    break;
                case (BlockTypesEnum.anyLinkableBlock):
                    et.t = typeof(Block);
                    et.allowNotLinkable = false;
                    break;
                default:
                    break;
            }
            return et;
        }
    }
}
