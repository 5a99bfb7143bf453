/*
 * A multicolor block that damage never collapses: damage goes to its decorated block instead.
 */
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.Scripts.inGame.grid;
using UnityEngine;

public class ImmortalMulticolorBlock : MulticolorBlock
{
    public override void setBlockModel(BlockModel blockModel)
    {
        base.setBlockModel(blockModel);

        DebugConsole.Log("Set delayAfterDamage inspector field of immortal multicolor", LogType.Warning, true);
        // Forced to zero after the base setup, overriding whatever the model set.
        delayAfterDamage    = 0;
    }

    /// <summary>
    /// Returns true when nothing is decorated or when the decorated block accepted the damage. A
    /// block already collapsing refuses damage.
    /// </summary>
    public override bool damage(DamageType dmgType, bool makeCarpet = false)
    {
        if (isCollapsing)
            return false;

        InGameGrid.NotifyGridOfChange();
        SetIsCollapsing(false);

        Block   decoratedBlock  = this.decoratedBlock;

        if (decoratedBlock == null || 
            decoratedBlock.damage(dmgType, makeCarpet))
        {
            return true;
        }

        return false;
    }
}
