using System.Collections.Generic;

using Assets.Scripts.inGame.gridElement.blocks.logic.cellLogic;
using Assets.scripts.inGame.gridElement.blocks;
using Assets.scripts.inGame.logic.data.blockData;

using UnityEngine;

/// <summary>
/// Returns the blocks of the wrapped rule, or an empty list if none is set.
/// </summary>
public class BaseBlockGenerationRule : AbstractBlockGenerationRule
{
    public AbstractBlockGenerationRule blockGeneratorRuleDecorated;

    public override List<Block> createBlocks(object args)
    {
        List<Block> blockList = new List<Block>();

        if (blockGeneratorRuleDecorated != null)
        {
            blockList.AddRange(blockGeneratorRuleDecorated.createBlocks(args));
        }

        return blockList;
    }
}
