/*
 * Chooses one of three fixed combo classes from an inspector enum and builds it for the swapped
 * pair, with the first cell as target and the second as other.
 */
using Assets.Scripts.inGame.shuffle.shuffleCombo;
namespace Assets.scripts.inGame.shuffle
{
    public class SimpleShuffleComboFactory : AbstractShuffleComboFactory
    {
        public enum SimpleCombosEnum
        {
            helperAndMagicCandy,
            helperAndHelper,
            magicCandyAndBlock
        }
        public SimpleCombosEnum simpleCombo = SimpleCombosEnum.helperAndMagicCandy;
        public AbstractBlockSetter blockSetter;
        /// <summary>
        /// Only helperAndHelper receives blockSetter. A value outside the three enum members falls
        /// to default and returns null, so the caller gets no combo.
        /// </summary>
        public override AbstractShuffleCombo CreateCombo(CellPosition fCellPos, CellPosition sCellPos, bool carpet)
        {
            switch (simpleCombo)
            {
                case (SimpleCombosEnum.helperAndMagicCandy):
                    return new HelperAndMagicCandyBlockCombo(fCellPos, sCellPos, comboSoundVariation);
                case (SimpleCombosEnum.helperAndHelper):
                    return new HelperAndHelperCombo(blockSetter, fCellPos, sCellPos, comboSoundVariation);
                case (SimpleCombosEnum.magicCandyAndBlock):
                    return new MagicCandyAndBlockCombo(fCellPos, sCellPos, comboSoundVariation);
                default:
                    return null;
            }
        }
    }
}
