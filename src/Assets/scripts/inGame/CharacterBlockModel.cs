/*
 * Block model whose constructor sets fixed character-block defaults: type and view keys, LinkBit
 * 0, LifeCount and MinBlockInMatch3 of -1, and Dynamic and DamageByPass off. Equality and hashing
 * are left entirely to BlockModel.
 */
using System;

namespace Assets.scripts.inGame
{
    [Serializable]
    public class CharacterBlockModel : BlockModel
    {
        public CharacterBlockModel() : base()
        {
            Type = "characterBlock";
            View = "characterBlockView";
            LinkBit = 0;
            LifeCount = -1;
            Dynamic = false;
            DamageByPass = false;
            MinBlockInMatch3 = -1;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
