/*
 * Packs six boolean comparison flags into one private int, one bit each. The getters test the bit
 * constant, and the setters clear the bit at the matching offset and then OR in the new value.
 * Each bit constant must therefore equal 1 << its offset, or a flag's getter and setter would
 * touch different bits. For example, setting LifeCount on an empty mask gives 8 (1 << 3), and its
 * getter reads 8 & 8 != 0 as true. ModelField names give the external key for each flag.
 */
using Assets.Scripts.Utils.MVVMUtils;

namespace Assets.scripts.inGame
{
    [System.Serializable]
    public class BlockModelComparsionMask : BaseModel
    {
        private const int LinkBitOffset = 0;
        private const int MinBlockInMatch3Offset = 1;
        private const int DynamicOffset = 2;
        private const int LifeCountOffset = 3;
        private const int DamageBypassOffset = 4;
        private const int ViewOffset = 5;

        /// <summary>
        /// Each value here is 1 shifted by the offset above of the same name.
        /// </summary>
        private const int LinkBitBit = 1;
        private const int MinBlockInMatch3Bit = 2;
        private const int DynamicBit = 4;
        private const int LifeCountBit = 8;
        private const int DamageBypassBit = 16;
        private const int ViewBit = 32;

        private int _mask;

        [ModelField("linkBit")]
        public bool LinkBit
        {
            get => (_mask & LinkBitBit) != 0;
            set => _mask = (_mask & ~(1 << LinkBitOffset)) | ((value ? 1 : 0) << LinkBitOffset);
        }

        [ModelField("minBlockInMatch3")]
        public bool MinBlockInMatch3
        {
            get => (_mask & MinBlockInMatch3Bit) != 0;
            set => _mask = (_mask & ~(1 << MinBlockInMatch3Offset)) | ((value ? 1 : 0) << MinBlockInMatch3Offset);
        }

        [ModelField("dynamic")]
        public bool Dynamic
        {
            get => (_mask & DynamicBit) != 0;
            set => _mask = (_mask & ~(1 << DynamicOffset)) | ((value ? 1 : 0) << DynamicOffset);
        }

        [ModelField("lifeCount")]
        public bool LifeCount
        {
            get => (_mask & LifeCountBit) != 0;
            set => _mask = (_mask & ~(1 << LifeCountOffset)) | ((value ? 1 : 0) << LifeCountOffset);
        }

        [ModelField("damageByPass")]
        public bool DamageByPass
        {
            get => (_mask & DamageBypassBit) != 0;
            set => _mask = (_mask & ~(1 << DamageBypassOffset)) | ((value ? 1 : 0) << DamageBypassOffset);
        }

        [ModelField("view")]
        public bool View
        {
            get => (_mask & ViewBit) != 0;
            set => _mask = (_mask & ~(1 << ViewOffset)) | ((value ? 1 : 0) << ViewOffset);
        }
    }
}
