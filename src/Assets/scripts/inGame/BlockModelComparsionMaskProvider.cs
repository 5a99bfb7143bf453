/*
 * Exposes a BlockModelComparsionMask as the provider's Model, built from six inspector booleans.
 * The mask is created lazily on the first read and copies the flags at that moment. UpdateModel
 * copies the flags again onto the existing mask, so later inspector edits reach it. Setting Model
 * converts the value with ConvertModel and replaces the cached mask. After that, the next
 * UpdateModel overwrites the replacement's flags with the inspector values.
 */
using Assets.Scripts.Utils.MVVMUtils;

namespace Assets.scripts.inGame {
    public class BlockModelComparsionMaskProvider : MonoBehavioursModelProvider {
        #region inspector fields

        public bool _linkBit;
        public bool _minBlockInMatch3;
        public bool _dynamic;
        public bool _lifeCount;
        public bool _damageByPass;
        public bool _view;

        #endregion

        #region public members

        BlockModelComparsionMask _mask;

        public override BaseModel Model {
            get => mask;
            protected set => mask = ConvertModel<BlockModelComparsionMask>(value);
        }
        #endregion
        #region private members

        /// <summary>
        /// A null cache is refilled with a new mask seeded from the inspector flags, so reads after
        /// the mask is cleared get a fresh one.
        /// </summary>
        BlockModelComparsionMask mask {
            get {
                if (_mask == null) {
                    _mask = new BlockModelComparsionMask() {
                        LinkBit = _linkBit,
                        MinBlockInMatch3 = _minBlockInMatch3,
                        Dynamic = _dynamic,
                        LifeCount = _lifeCount,
                        DamageByPass = _damageByPass,
                        View = _view
                    };
                }
                return _mask;
            }
            set => _mask = value;
        }
        protected override void UpdateModel() {
            // The base update runs before the flags are copied.
            base.UpdateModel();
            mask.LinkBit = _linkBit;
            mask.MinBlockInMatch3 = _minBlockInMatch3;
            mask.Dynamic = _dynamic;
            mask.LifeCount = _lifeCount;
            mask.DamageByPass = _damageByPass;
            mask.View = _view;
        }
        #endregion
    }
}
