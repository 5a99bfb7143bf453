/*
 * Handles a helper block swapped with a magic candy. The constructor reorders the pair so
 * targetCellPos holds the LegacyHelperBlock, tells that helper which cell it was combined with,
 * and locks both cells. Activate damages only the helper cell; the other cell stays locked until
 * the damage queue finishes, when both cells unlock and the combo completes.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame.blockChain;
namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public class HelperAndMagicCandyBlockCombo : AbstractShuffleCombo
    {
        public  HelperAndMagicCandyBlockCombo(CellPosition targetCellPos, CellPosition otherCellPos, string comboSoundVariation)
            : base(targetCellPos, otherCellPos, comboSoundVariation)
        {

            Debug.LogError("FIXME: helperCombo");
            // If the first cell's block is not a LegacyHelperBlock the two positions are swapped,
            // so later code can treat targetCellPos as the helper whichever way the swap went.
            if (!(this.targetCellPos.cell.block is LegacyHelperBlock))
            {
                CellPosition t = this.targetCellPos;
                this.targetCellPos = this.otherCellPos;
                this.otherCellPos = t;

            }

            (this.targetCellPos.cell.block as LegacyHelperBlock).SetComboCell(this.otherCellPos);
            this.targetCellPos.IsLock = true;
            this.otherCellPos.IsLock = true;
        }
        public override HashSet<CellPosition> GetAffectedCellPositions()
        {
            return new HashSet<CellPosition>() {targetCellPos, otherCellPos};
        }

        public override void Activate(Assets.Scripts.inGame.grid.InGameGrid grid)
        {
            base.Activate(grid);
            CellPositionDamagingController damaging = CellPosDmgControllerFactory.CreateCellPositionDamagingController(DamageType.Combo, 0);
            damaging.AddCellPos(targetCellPos, true);
            damaging.FinishQueueDamagingEventHandler += OnDamageCompleted;
            damaging.Damage(false);
        }

        protected void OnDamageCompleted(CellPositionDamagingController dmgController)
        {
            dmgController.FinishQueueDamagingEventHandler -= OnDamageCompleted;
            targetCellPos.IsLock = false;
            otherCellPos.IsLock = false;
            CompleteCombo();
        }
    }
}
