/*
 * Block-collection win condition that adds a shown block, a target block list and a count to the
 * base, and includes all three in equality, hashing and cloning.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils;
using Assets.Scripts.Utils.MVVMUtils;

namespace Assets.scripts.inGame
{
    /// <summary>
    /// Win condition "get some block": collect TargetBlockCount blocks of TargetBlocks (block bank
    /// ids); TargetBlock is the first of them, the one shown.
    /// </summary>
    [Serializable]
    public class BlockWinConditionModel : WinConditionModel
    {
        public BlockWinConditionModel()
        {
            TargetBlocks = new List<int>();
        }

        [ModelField("targetBlock")]
        public int TargetBlock { get; set; }

        [ModelField("targetBlocks")]
        public List<int> TargetBlocks { get; set; }

        [ModelField("targetBlockCount")]
        public int TargetBlockCount { get; set; }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            var other = obj as BlockWinConditionModel;
            if (other == null)
                return false;

            // Reached only after the base check and the type check pass; the two ints are compared
            // directly and the list through CollectionUtils.
            return TargetBlock == other.TargetBlock && TargetBlockCount == other.TargetBlockCount
                && CollectionUtils.IsEquals(TargetBlocks, other.TargetBlocks);
        }

        public override int GetHashCode()
        {
            // The fields are combined by XOR: TargetBlock 5 and TargetBlockCount 12 give 5 ^ 12 =
            // 9 before the base and list hashes join in.
            return base.GetHashCode() ^ TargetBlock ^ TargetBlockCount ^ TargetBlocks.GetElementsHashCode();
        }

        public override object Clone()
        {
            var clone = (BlockWinConditionModel)base.Clone();
            // The list gets a fresh copy, so the clone's targets can be edited apart from this
            // model.
            clone.TargetBlocks = new List<int>(TargetBlocks);
            return clone;
        }
    }
}
