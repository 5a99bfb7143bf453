/*
 * Runs the damage for a chain that produces a bonus. Before the usual damage, eligible blocks and
 * the block at the place cell fly to the place cell and are destroyed on arrival. The inherited
 * damage then starts through the shared coroutine runner after gatheringWaitDuration. When damage
 * finishes, the place cell is moved to the ingameGrid layer after the remaining gathering time.
 * Init must be called before use. The figure overload sets the figure and then recomputes the
 * flight time from its first bonus block.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.gridElement.blocks.view;
using UnityEngine;
using Assets.Modules.utils;
using Tweeners;

namespace Assets.scripts.inGame.blockChain
{
    public class BonusCellPositionDamagingController : CellPositionDamagingController
    {
        protected CellPosition placeCell;
        protected ShuffleFigureController figure;
        protected float gatheringDuration;

        protected const string layerName = "ingameGrid";

        protected Tweeners.BonusCellPositionDamagingControllerParams BonusDamageParams => (Tweeners.BonusCellPositionDamagingControllerParams)damageParams;

        public void Init(CellPosition placeCell, DamageType damageType, Tweeners.BaseCellPositionDamagingControllerParams damageParams, int bonusScore)
        {
            Init(damageType, damageParams, bonusScore);

            this.placeCell = placeCell;
            // A pooled controller may still hold the figure of its last use.
            figure = null;
            gatheringDuration = CountGatheringDuration();
            NoPause = true;
        }

        public void Init(ShuffleFigureController figure, DamageType damageType, Tweeners.BaseCellPositionDamagingControllerParams damageParams, int bonusScore)
        {
            // The place-cell overload clears figure, so figure is set afterwards and the duration
            // is recounted. Counting before that would always give the default.
            Init(figure.CellPosPlace, damageType, damageParams, bonusScore);

            this.figure = figure;
            gatheringDuration = CountGatheringDuration();
        }

        /// <summary>
        /// Replaces the base damage start: after the delay, it starts gathering, and gathering
        /// schedules the real damage.
        /// </summary>
        protected override IEnumerator ApplyDamage(float delay = 0.0f, bool makeCarpet = false)
        {
            if (delay > 0) yield return new WaitForSeconds(delay);

            StartGathering();
        }

        protected void StartGathering()
        {
            // With no block view at the place cell there is nothing to gather into. The place cell
            // is unlocked and the damage is scheduled directly.
            if (placeCell == null || placeCell.cell == null || placeCell.cell.block == null || placeCell.cell.block.view == null)
            {
                if (placeCell != null)
                {
                    placeCell.IsLock = false;
                    placeCell.isDamageForbidden = false;
                }
                WaitForDamage();
                return;
            }

            // The next link is looked up per controller, so this walk follows this controller's
            // own order of targets.
            for (TargetCellPositionNode n = targetHead; n != null; n = n.next[this])
            {
                if (n.cellPosition == null || n.cellPosition.cell == null || n.cellPosition.cell.block == null || n.cellPosition.cell.block.view == null) continue;

                // Only blocks whose views are listed in unUseExplosionsOnDeath lose their death
                // effects. Of those, only valid flying blocks move.
                if (!CellPositionDamagingController.unUseExplosionsOnDeath.Contains(n.cellPosition.cell.block.blockModel.View)) continue;

                n.cellPosition.cell.block.view.UseExplosionsOnDeath = false;
                n.cellPosition.cell.block.view.UseAnimationOnDeath = false;

                if (ValidateAsFlyingBlock(n.cellPosition))
                {
                    ApplyFlying(n.cellPosition.cell.block);
                }
            }

            // The place cell's own block always flies and has its death effects turned off.
            var placeBlockView = placeCell.cell.block.view;
            placeBlockView.UseExplosionsOnDeath = false;
            placeBlockView.UseAnimationOnDeath = false;

            ApplyFlying(placeCell.cell.block);

            WaitForDamage();
        }

        private IEnumerator OnGatheringCompletedCoroutine(CellPosition placeCell, float delay)
        {
            yield return new WaitForSeconds(delay);

            OnGatheringCompleted(placeCell);
        }

        /// <summary>
        /// MoveToLayer receives the place cell's transform and the ingameGrid layer index.
        /// </summary>
        private void OnGatheringCompleted(CellPosition placeCell)
        {
            var placeCellGameObjectTransform = placeCell.transform;
            var newLayer = LayerMask.NameToLayer(layerName);
            GameObjectUtils.MoveToLayer(placeCellGameObjectTransform, newLayer);
        }

        /// <summary>
        /// Starts from the default duration and switches to a specific one only when the figure's
        /// first bonus block is a firework, big bomb, TNT or big TNT type. Other types, or no
        /// figure, keep the default.
        /// </summary>
        protected float CountGatheringDuration()
        {
            float resDuration = BonusDamageParams.gatheringDuration;

            if (figure != null && figure.BonusBlocks.Count > 0)
            {
                switch (figure.BonusBlocks[0].blockModel.Type)
                {
                    case "fireworkBlock": resDuration = BonusDamageParams.gatheringDurationFireworkBlock; break;
                    case "bigBombBlock": resDuration = BonusDamageParams.gatheringDurationBigBombBlock; break;
                    case "tntBombBlock": resDuration = BonusDamageParams.gatheringDurationTntBombBlock; break;
                    case "bigTntBombBlock": resDuration = BonusDamageParams.gatheringDurationBigTntBombBlock; break;
                }
            }
            return resDuration;
        }

        /// <summary>
        /// Tweens the view to the place cell over gatheringDuration along the configured curve and
        /// destroys it when the tween completes. It also reports activity to inGame for that same
        /// time.
        /// </summary>
        protected void ApplyFlying(Block b)
        {
            BlockView blockView = b.view;
            blockView.IsGathering = true;

            LTDescr d = LeanTween.move(blockView.gameObject, placeCell.transform.position, gatheringDuration);
            d.setEase(BonusDamageParams.gatheringAnimCurve);
            d.setOnComplete(() => OnBlockFlown(blockView));

            inGame.ConfirmActivityFor(gatheringDuration);
        }

        /// <summary>
        /// Eligible blocks are dynamic, not collapsing, of type colorBlock and not at the place
        /// cell itself.
        /// </summary>
        protected bool ValidateAsFlyingBlock(CellPosition cellPos)
        {
            return placeCell != cellPos && cellPos.cell.block != null && cellPos.cell.block.dynamic && !cellPos.cell.block.isCollapsing && cellPos.cell.block.blockModel.Type == "colorBlock";
        }

        protected void OnBlockFlown(BlockView blockView)
        {
            if (!blockView.isDestroyed)
                blockView.destroySelf();
        }

        protected override void DamageFinish()
        {
            base.DamageFinish();

            // Copied to a local so the delayed layer change targets this use's place cell even if
            // the controller is re-initialised first.
            CellPosition l_placeCell = placeCell;

            // Runs the layer change once the gathering time not already spent in the damage wait
            // has passed. For example, 0.5 seconds of gathering minus a 0.3 second wait gives 0.2.
            Assets.Modules.utils.CoroutineRunner.Instance.StartCoroutine(
                OnGatheringCompletedCoroutine(l_placeCell, gatheringDuration - BonusDamageParams.gatheringWaitDuration));
        }

        /// <summary>
        /// Runs the inherited damage on the shared runner after gatheringWaitDuration, giving
        /// flying blocks time to move first.
        /// </summary>
        protected void WaitForDamage()
        {
            Assets.Modules.utils.CoroutineRunner.Instance.RunCoroutine(
                base.ApplyDamage(BonusDamageParams.gatheringWaitDuration));
        }
    }
}
