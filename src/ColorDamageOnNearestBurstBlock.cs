/*
 * Block whose setup copies its fields from the model like a plain block, but also takes a separate
 * link bit for near-burst damage.
 */
using UnityEngine;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame;
using Assets.modules.utils.Json;
using Assets.modules.utils.pool;

public class ColorDamageOnNearestBurstBlock : Block
{
    public void setBlockModel(BlockModel blockModel, int linkBit)
    {
        this.blockModel = blockModel;

        _linkBit = blockModel.LinkBit;
        _minBlockInBlockChain = blockModel.MinBlockInMatch3;
        _dynamic = blockModel.Dynamic;
        lifeCount = blockModel.LifeCount;
        _damageBypass = blockModel.DamageByPass;
        isDamagable = true;

        isDamageOnNearBurst = blockModel.IsDamageOnNearBurst;
        // The parameter, not the model's LinkBit, sets the near-burst link bit; the factory
        // supplies it from its lookup tables.
        IsDamageOnNearBurstLinkBit = linkBit;

        SetIsCollapsing(false);
    }
}
