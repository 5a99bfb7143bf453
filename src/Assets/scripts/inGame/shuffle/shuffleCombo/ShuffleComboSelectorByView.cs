/*
 * Provides the two-set matching used by the shuffle combo selectors, plus a variant that matches
 * on view names. The generic base checks a swapped pair in both orders against requiredHashSet1
 * and requiredHashSet2 and, on a match, records the target, other and effect-target positions.
 * Subclasses only define how a block is tested against a set and how the sets are filled.
 * ShuffleComboSelectorByView fills them from view names and matches on a block model's View.
 */
using System.Collections.Generic;
namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public abstract class GenericShuffleComboSelector<T> : AbstractShuffleComboSelector
    {
        protected HashSet<T> requiredHashSet1 = null;
        protected HashSet<T> requiredHashSet2 = null;

        public bool targetBlockIsInFirstList = true;
        public bool effectTargetIsInFirstList = true;

        /// <summary>
        /// The first cell is tried against set 1 first, and is tried against set 2 only if that
        /// fails. With targetBlockIsInFirstList true the target is always the block that matched
        /// set 1: if the second cell matched set 1, the second cell becomes the target.
        /// effectTargetIsInFirstList picks the set-1 cell as effect target in the same way. If both
        /// orders fail, the recorded positions are left as they were.
        /// </summary>
        protected override bool CheckRequiredBlocks(CellPosition fCellPos, CellPosition sCellPos)
        {
            Block fb = GetRequiredBlock(fCellPos.cell.block, requiredHashSet1);
            Block sb = GetRequiredBlock(sCellPos.cell.block, requiredHashSet2);
            if (fb != null && sb != null)
            {
                TargetBlock = targetBlockIsInFirstList ? fb : sb;
                TargetCellPosition = targetBlockIsInFirstList ? fCellPos : sCellPos;
                OtherBlock = targetBlockIsInFirstList ? sb : fb;
                OtherCellPosition = targetBlockIsInFirstList ? sCellPos : fCellPos;
                EffectTargetCellPosition = effectTargetIsInFirstList ? fCellPos : sCellPos;
                return true;
            }
            fb = GetRequiredBlock(fCellPos.cell.block, requiredHashSet2);
            sb = GetRequiredBlock(sCellPos.cell.block, requiredHashSet1);
            if (fb != null && sb != null)
            {
                TargetBlock = targetBlockIsInFirstList ? sb : fb;
                TargetCellPosition = targetBlockIsInFirstList ? sCellPos : fCellPos;
                OtherBlock = targetBlockIsInFirstList ? fb : sb;
                OtherCellPosition = targetBlockIsInFirstList ? fCellPos : sCellPos;
                EffectTargetCellPosition = effectTargetIsInFirstList ? sCellPos : fCellPos;
                return true;
            }
            return false;
        }

        protected abstract Block GetRequiredBlock(Block b, HashSet<T> hs);

        protected override void Start()
        {
            base.Start();
            InitHashSets();
        }

        /// <summary>
        /// Replaces both sets with empty ones; overrides call this first and then fill them.
        /// </summary>
        protected virtual void InitHashSets()
        {
            requiredHashSet1 = new HashSet<T>();
            requiredHashSet2 = new HashSet<T>();
        }
    }

    public class ShuffleComboSelectorByView : GenericShuffleComboSelector<string>
    {
        public string[] requiredViews1;
        public string[] requiredViews2;

        /// <summary>
        /// Walks from the outer block inward through decoratedBlock and returns the first block
        /// whose model View is in the set, or null.
        /// </summary>
        protected override Block GetRequiredBlock(Block b, HashSet<string> hs)
        {
            while (b != null)
            {
                if (hs.Contains(b.blockModel.View))
                {
                    return b;
                }
                b = b.decoratedBlock;
            }
            return null;
        }

        protected override void InitHashSets()
        {
            base.InitHashSets();
            for (int i = 0; i < requiredViews1.Length; ++i)
            {
                requiredHashSet1.Add(requiredViews1[i]);
            }
            for (int i = 0; i < requiredViews2.Length; ++i)
            {
                requiredHashSet2.Add(requiredViews2[i]);
            }
        }
    }
}
