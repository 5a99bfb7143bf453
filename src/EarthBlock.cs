/*
 * Block that setBlockModel marks as damaged by nearby bursts and as unshufflable, and that lets
 * damage pass only once its lives reach zero.
 */
using UnityEngine;

public class EarthBlock : Block
{
    public override bool damageBypass { get { return base.damageBypass && lifeCount == 0; } set { base.damageBypass = value; } }
    public override bool IsTarget
    {
        get
        {
            // && binds tighter than ||, so the second case needs all four of its conditions.
            return IsAlternativeDeth || base.damageBypass && lifeCount == 1 && decoratedBlock != null && decoratedBlock.IsAlternativeDeth;
        }
    }

    public override void setBlockModel(Assets.scripts.inGame.BlockModel blockModel)
    {
        base.setBlockModel(blockModel);
        isDamageOnNearBurst = true;
        unShufflable = true;
    }
}
