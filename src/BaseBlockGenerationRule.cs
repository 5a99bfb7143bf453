/*
 * Returns a fresh list holding the decorated rule's blocks, or an empty list when no rule is set,
 * so rules can be chained.
 */
using System.Collections.Generic;

using Assets.scripts.inGame.gridElement.blocks;

using UnityEngine;

public class BaseBlockGenerationRule : AbstractBlockGenerationRule
{
    public AbstractBlockGenerationRule blockGeneratorRuleDecorated;

    public override List<Block> createBlocks(object args)
    {
        List<Block> blockList = new List<Block>();

        if (blockGeneratorRuleDecorated != null)
        {
            // A null result from the decorated rule makes AddRange throw ArgumentNullException.
            blockList.AddRange(blockGeneratorRuleDecorated.createBlocks(args));
        }

        return blockList;
    }
}
