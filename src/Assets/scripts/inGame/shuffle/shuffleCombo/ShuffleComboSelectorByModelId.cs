/*
 * Matches swapped blocks by block model id. Each side's set is the union of ids from its
 * BlockModelProviders, and a block, or any block it decorates, matches when its model id is in the
 * set.
 */
using System.Collections.Generic;
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public class ShuffleComboSelectorByModelId : GenericShuffleComboSelector<int>
    {
        public BlockModelProvider[] requiredBlockModels1;
        public BlockModelProvider[] requiredBlockModels2;

        /// <summary>
        /// Rebuilds both sets before every check, so a match uses the providers' ids as they are at
        /// check time rather than as they were at Start.
        /// </summary>
        protected override bool CheckRequiredBlocks(CellPosition fCellPos, CellPosition sCellPos)
        {
            InitHashSets();
            return base.CheckRequiredBlocks(fCellPos, sCellPos);
        }

        protected override Block GetRequiredBlock(Block b, HashSet<int> hs)
        {
            while (b != null)
            {
                if (hs.Contains(b.blockModel.Id))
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
            for (int i = 0; i < requiredBlockModels1.Length; ++i)
            {
                (requiredHashSet1).UnionWith(requiredBlockModels1[i].BlockModelsId);
            }
            for (int i = 0; i < requiredBlockModels2.Length; ++i)
            {
                (requiredHashSet2).UnionWith(requiredBlockModels2[i].BlockModelsId);
            }
        }
    }
}
