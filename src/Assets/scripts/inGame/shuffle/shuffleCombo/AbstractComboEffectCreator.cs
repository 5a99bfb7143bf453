/*
 * Builds the combo effect for a target cell. A subclass picks an effect prefab through
 * SelectComboEffect, and CreateComboEffect instantiates a copy at the cell's world position with
 * identity rotation. It returns the copy's AbstractComboEffect component, or null when no prefab
 * was selected.
 */
using UnityEngine;
using Assets.Scripts.inGame.grid;

namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public abstract class AbstractComboEffectCreator : MonoBehaviour
    {
        public abstract AbstractComboEffect CreateComboEffect(CellPosition effectTargetCellPos, Block effectTargetBlock);
    }

    public abstract class AbstractComboEffectFactory : AbstractComboEffectCreator
    {
        protected abstract AbstractComboEffect SelectComboEffect(CellPosition effectTargetCellPos, Block effectTargetBlock);

        public override AbstractComboEffect CreateComboEffect(CellPosition effectTargetCellPos, Block effectTargetBlock)
        {
            return InternalCreate(SelectComboEffect(effectTargetCellPos, effectTargetBlock), effectTargetCellPos.transform.position);
        }

        private AbstractComboEffect InternalCreate(AbstractComboEffect comboEffect, Vector3 effectPos)
        {
            if (comboEffect == null)
                return null;

            GameObject obj = Instantiate(comboEffect.gameObject, effectPos, Quaternion.identity);
            return obj.GetComponent<AbstractComboEffect>();
        }

        /// <summary>
        /// Base for serialized rules; comboEffect is the prefab that gets cloned, not a live
        /// instance.
        /// </summary>
        public class BaseComboCreationRule
        {
            public AbstractComboEffect comboEffect;
        }
    }
}
