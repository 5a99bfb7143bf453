/*
 * Makes the block immune to damage once its model is set. SetDamageLinkBit re-enables damage while
 * the block has at least two lives, records the link bit and raises onLinkBitChangedEvent with it.
 * With more than one life, only Match3 damage passes, or Combo damage once the link bit differs
 * from short.MaxValue. On its last life, every damage type goes to the base.
 */
using System;

public class LanternBlock : Block
{
    public event Action<int> onLinkBitChangedEvent;

    public override void setBlockModel(Assets.scripts.inGame.BlockModel blockModel)
    {
        base.setBlockModel(blockModel);
        isDamagable = false;
    }

    public void SetDamageLinkBit(int linkBit)
    {
        if (lifeCount >= 2)
        {
            isDamagable = true;
            IsDamageOnNearBurstLinkBit = linkBit;
            if (onLinkBitChangedEvent != null)
            {
                onLinkBitChangedEvent(linkBit);
            }
        }
    }

    public override bool damage(Assets.scripts.inGame.blockChain.DamageType dmgType, bool makeCarpet = false)
    {
        if (lifeCount > 1)
        {
            if (dmgType == Assets.scripts.inGame.blockChain.DamageType.Match3)
            {
                return base.damage(dmgType, makeCarpet);
            }
            if (dmgType == Assets.scripts.inGame.blockChain.DamageType.Combo && IsDamageOnNearBurstLinkBit != short.MaxValue)
            {
                return base.damage(dmgType, makeCarpet);
            }
            return false;
        }
        else
        {
            return base.damage(dmgType, makeCarpet);
        }
    }
}
