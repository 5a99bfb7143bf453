/*
 * Near-burst-damaged block that overrides its damage type code with the fixed value 21.
 */
using System;

namespace Assets.scripts.inGame
{
    [Serializable]
    public class JellyBlockModel : DamageOnNearBurstBlockModel
    {
        public override int nearBurstDamageType => 21;
    }
}
