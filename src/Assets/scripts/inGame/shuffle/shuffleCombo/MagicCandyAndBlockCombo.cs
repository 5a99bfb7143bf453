/*
 * Handles magic candies in a swapped pair. Each cell whose top block is a MagicCandyBlock is told
 * its partner cell, those cells are damaged as a Match3 hit, and the combo completes at once.
 */
using System.Collections.Generic;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame.blockChain;
using UnityEngine;
namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public class MagicCandyAndBlockCombo : AbstractShuffleCombo
    {
        public MagicCandyAndBlockCombo(CellPosition targetCellPos, CellPosition otherCellPos, string comboSoundVariation)
            : base(targetCellPos, otherCellPos, comboSoundVariation)
        {
            
        }

        public override void Activate(Assets.Scripts.inGame.grid.InGameGrid grid)
        {
            // With no grid or cycle controller the combo completes without activating, so a
            // controller waiting on it still sees it finish.
            if (grid == null || ingameCycleController == null)
            {
                CompleteCombo();
                return;
            }
            base.Activate(grid);

            List<CellPosition> cursedCells = new List<CellPosition>();
            // Only the outermost block is tested, so a candy under a decorator is not collected.
            // If neither cell holds a candy the list is empty and nothing is damaged.
            if (targetCellPos != null && targetCellPos.cell != null && targetCellPos.cell.block != null)
            {
                if (targetCellPos.cell.block is MagicCandyBlock)
                {
                    (targetCellPos.cell.block as MagicCandyBlock).shuffleCell = otherCellPos;
                    cursedCells.Add(targetCellPos);
                }
            }
            if (otherCellPos != null && otherCellPos.cell != null && otherCellPos.cell.block != null)
            {
                if (otherCellPos.cell.block is MagicCandyBlock)
                {
                    (otherCellPos.cell.block as MagicCandyBlock).shuffleCell = targetCellPos;
                    cursedCells.Add(otherCellPos);
                }
            }
            // The damaging manager hands back no controller to wait on; the hits are dealt as it
            // starts, so the combo completes right after.
            ingameCycleController.DamagingManager.DamageCellPositions(cursedCells, DamageType.Match3, false, false);
            CompleteCombo();
        }

        protected void OnDamageCompleted(CellPositionDamagingController dmgController)
        {
            dmgController.FinishQueueDamagingEventHandler -= OnDamageCompleted;
            CompleteCombo();
        }

        /// <summary>
        /// Holds zero, one or two cells, by the same top-block test that Activate uses to pick the
        /// cells it damages.
        /// </summary>
        public override HashSet<CellPosition> GetAffectedCellPositions()
        {
            HashSet<CellPosition> hs = new HashSet<CellPosition>();
            if (targetCellPos.cell.block is MagicCandyBlock)
            {
                hs.Add(targetCellPos);
            }
            if (otherCellPos.cell.block is MagicCandyBlock)
            {
                hs.Add(otherCellPos);
            }
            return hs;
        }
    }
}
