/*
 * Near-burst block with the fixed damage type code 19. It is equal to another object only when
 * base equality holds and that object is also a TowelRollBlockModel.
 */
using System;
using Assets.scripts.inGame;

public class TowelRollBlockModel : DamageOnNearBurstBlockModel
{
    public override int nearBurstDamageType => 19;

    public override bool Equals(object obj)
    {
        if (!base.Equals(obj))
            return false;

        if (!(obj is TowelRollBlockModel))
            return false;

        return true;
    }
}
