/*
 * Picks the effect prefab whose rule linkBit equals the target block model's LinkBit. The first
 * matching rule in array order wins. With no match it returns null, and the base factory then
 * creates no effect.
 */
using UnityEngine;

using Assets.Modules.utils;
using Assets.Modules.utils.singletone;

namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public class ComboEffectFactoryByLinkBit : AbstractComboEffectFactory
    {
        public ComboCreationRuleByLinkBit[] comboCreationRules;

        protected override AbstractComboEffect SelectComboEffect(CellPosition effectTargetCellPos, Block effectTargetBlock)
        {
            for(int i = 0; i < comboCreationRules.Length; i++)
            {
                if (effectTargetBlock.blockModel.LinkBit == comboCreationRules[i].linkBit)
                    return comboCreationRules[i].comboEffect;
            }
            return null;
        }

        [System.Serializable]
        public class ComboCreationRuleByLinkBit : BaseComboCreationRule
        {
            public int linkBit;
        }
    }
}
