/// <summary>
/// While at full life, the block ignores all damage except Elements, Combo and Boost. The first hit
/// it accepts sets isDamageOnNearBurst. Every accepted hit goes to the base with makeCarpet forced
/// to false.
/// </summary>
public class RockBlock : Block
{
    public override bool damage(Assets.scripts.inGame.blockChain.DamageType dmgType, bool makeCarpet = false)
    {
        if (dmgType != Assets.scripts.inGame.blockChain.DamageType.Elements && lifeCount == blockModel.LifeCount &&
            dmgType != Assets.scripts.inGame.blockChain.DamageType.Combo && dmgType != Assets.scripts.inGame.blockChain.DamageType.Boost)
            return false;
        OnDamage();
        return base.damage(dmgType, false);
    }

    void OnDamage()
    {
        if (lifeCount == blockModel.LifeCount)
            isDamageOnNearBurst = true;
    }
}
