/*
 * Damages target cells in one of two ways. The usual way sends a collected list through the
 * damaging manager's coroutine: with no effect, on a single effect's apply signal, or after a
 * separate effect has reached every cell. The other way runs an expanding radius wave from the
 * first target when a MulticolorAndMulticolorComboEffect raises its damage event. Cells reached by
 * a separate effect are flagged IsKindaCollapsing on arrival and unflagged after damage.
 * Coroutines run on the shared CoroutineRunner, and the in-game cycle's activity is extended to
 * cover them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.scripts.inGame;
using Assets.Modules.utils;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.InGameCycleController;

namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public class DamageComboAction : AbstractComboAction
    {
        protected bool separatedDamage;
        protected bool carpet;
        protected List<CellPosition> dmgCellPoses = new List<CellPosition>();


        public DamageComboAction(CellPosition[] targets, AbstractComboEffect effect, float startDelay, bool carpet)
            : base(targets, effect, startDelay)
        {
            this.carpet = carpet;
        }
        

        /// <summary>
        /// One-shot: unsubscribes, then starts the wave from the first target, or damages every
        /// target at once when the first target is null.
        /// </summary>
        private void OnDamageEvent()
        {
            (effect as MulticolorAndMulticolorComboEffect).DamageEvent -= OnDamageEvent;
            if (Targets[0] != null)
                CoroutineRunner.Instance.StartCoroutine(RadiusDamage(Targets[0]));
            else
                DamageAll();
        }

        protected override void StartComboEffectWithDamage()
        {
            base.StartComboEffectWithDamage();
            (effect as MulticolorAndMulticolorComboEffect).DamageEvent += OnDamageEvent;
            effect.StartEffect();
        }

        /// <summary>
        /// Runs on the single effect's apply signal; the action completes later, when the effect
        /// finishes.
        /// </summary>
        public override void ApplyAction()
        {
            DamageAll();
        }

        protected override void StartNoEffect()
        {
            base.StartNoEffect();
            DamageAll();
        }
        protected override void CompleteOnSingleEffect()
        {
            base.CompleteOnSingleEffect();
            CompleteAction();
        }
        protected override void CompleteOnSeparateEffect()
        {
            base.CompleteOnSeparateEffect();
            // Completion is raised before the damage coroutine starts, so chained actions may
            // begin while the collected cells are still being damaged.
            CompleteAction();
            DoDamage();
        }
        protected override void CompleteOnEffectWithDamage()
        {
            CompleteAction();
        }

        /// <summary>
        /// Collects the reached cells in arrival order for DoDamage.
        /// </summary>
        protected override void OnTargetEffectCompleted(GenericSeparateComboEffect<CellPosition> comboEffect, CellPosition cellPos)
        {
            base.OnTargetEffectCompleted(comboEffect, cellPos);
            if (cellPos != null)
                dmgCellPoses.Add(cellPos);
            if (cellPos != null && cellPos.cell != null && cellPos.cell.block != null)
                cellPos.cell.block.IsKindaCollapsing = true;
        }

        private void DoDamage()
        {
            if (ingameCycleController == null)
                return;

            // Allows one frame per target plus 1s; for example, 10 targets at 0.016s confirm
            // 1.16s.
            ingameCycleController.ConfirmActivityFor(Time.deltaTime * Targets.Length + 1f);
            CoroutineRunner.Instance.StartCoroutine(Damage(dmgCellPoses, carpet));
        }
        protected void DamageAll()
        {
            // The list is built from the last target to the first and skips targets without a
            // cell.
            for (int i = Targets.Length - 1; i >= 0; i--)
            {
                if (Targets[i] != null && Targets[i].cell != null)
                    dmgCellPoses.Add(Targets[i]);
            }
            DoDamage();
        }

        protected IEnumerator RadiusDamage(CellPosition startCelPos)
        {
            var inGameCycleController = (BaseInGameCycleController)Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));
            // The radius is the largest column or row distance from the start cell to a grid edge,
            // so the wave reaches the farthest edge. For example, width 9 at column 2 gives
            // max(6,2)=6, height 9 at row 4 gives 4, so the radius is 6.
            int radius = System.Math.Max(System.Math.Max(ingameCycleController.Grid.width - startCelPos.currentSectorLocalCol - 1, startCelPos.currentSectorLocalCol), System.Math.Max(ingameCycleController.Grid.height - startCelPos.currentSectorLocalRow - 1, startCelPos.currentSectorLocalRow));
            // Takes the smaller of the per-target estimate and the wave length; for example,
            // radius 6 caps it at 2.7s.
            float time = Mathf.Min(Time.deltaTime * Targets.Length + 1f, (radius + 1) * 0.1f + 2f);
            ingameCycleController.ConfirmActivityFor(time);
            for (int i = 0; i <= radius; i++)
            {
                List<CellPosition> cellPoses = new List<CellPosition>();
                List<CellPosition> affectedCellPositions = inGameCycleController.Grid.GetCellPositionInRadiusFixed(startCelPos, i, true);
                // Each non-empty ring is damaged, followed by a 0.1s wait that the 0.15s
                // confirmation covers; empty rings add no wait.
                if (affectedCellPositions.Count > 0)
                {
                    for (int m = affectedCellPositions.Count - 1; m >= 0; m--)
                    {
                        affectedCellPositions[m].Damage(DamageType.Elements, carpet);
                        dmgCellPoses.Add(affectedCellPositions[m]);
                    }

                    ingameCycleController.ConfirmActivityFor(0.15f);
                    yield return new WaitForSeconds(0.1f);
                    affectedCellPositions.Clear();
                }
            }

            // The wave itself does not complete the action; completion comes when the effect
            // finishes.
            for(int i = 0; i < dmgCellPoses.Count; i++)
            {
                if(dmgCellPoses[i].cell != null && dmgCellPoses[i].cell.block != null)
                    dmgCellPoses[i].cell.block.IsKindaCollapsing = false;
            }
        }


        protected void CreateAndDamage(CellPosition cellPos)
        {
            if (cellPos == null || cellPos.cell == null || DmgControllerFactory == null)
                return;
        }
        protected IEnumerator Damage(List<CellPosition> dmgCellPoses, bool carpet)
        {
            // Waits for the manager to finish damaging before clearing the collapse flags.
            yield return ingameCycleController.DamagingManager.DamageCellPositionsCoroutine(dmgCellPoses, DamageType.Combo, carpet, true, true);

            for (int i = 0; i < dmgCellPoses.Count; i++)
            {
                if (dmgCellPoses[i].cell != null && dmgCellPoses[i].cell.block != null)
                    dmgCellPoses[i].cell.block.IsKindaCollapsing = false;
            }

            // With no effect or no animator, the action completes here after damage; otherwise
            // completion is left to the effect's finish handlers.
            if (effect == null || effect.animator == null)
                CompleteAction();
        }
    }
}
