/*
 * Implements a boost that damages grid cells chosen from the touched cell. On activation it
 * creates a cell-position damaging controller and listens for its queue-finished event. On
 * touch-up, the subclass's getTargetCellPositions supplies the targets, which are filtered by
 * CheckForDamageAllowance and queued in that controller. If any remain, the Damage coroutine waits
 * _usingDelay, then damages them through the cycle controller's DamagingManager. Completion is
 * reported through onActionComplete, both from that coroutine and from the controller's finish
 * event. On deactivation the controller is torn down, but only while the boost is not in use and
 * the controller is not damaging.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.scripts.inGame.blockChain;
using System.Collections;
using Assets.scripts.inGame.gridElement.blocks;
using Assets.Modules.utils.singletone;

namespace Assets.scripts.inGame.boosts {
    public class LocalDamagingBoost : LocalBoost {

        public Transform onTargetCellFxPrefab;

        /// <summary>
        /// Block types listed here count as damage targets even when their cell position reports
        /// IsDamageable as false; see CheckForDamageAllowance.
        /// </summary>
        public readonly string[] damageableIndestructibleBlocks = new string[] { "bucketBlock", "damage on near burst block", "sharpBlock"};

        private Assets.scripts.inGame.blockChain.CellPositionDamagingController cellPosDmgController;

        private bool _boostUsing;

        public CellPositionDamagingControllerFactory cellPosDmgControllerFactory {
            get {
                return SceneComponentProvider.GetComponent(typeof(CellPositionDamagingControllerFactory)) as CellPositionDamagingControllerFactory;
            }
        }

        /// <summary>
        /// Makes the boost last at least as long as the on-target effect. For example, with a base
        /// duration of 2 and an effect duration of 2.5, the result is 2.5.
        /// </summary>
        override public float BoostUsingDuration {
            get {
                return Mathf.Max(base.BoostUsingDuration, OnTargetCellFxPrefabDuration);
            }
        }

        /// <summary>
        /// Equals _usingDelay plus the longer of the prefab's Animation and Animator lengths. For
        /// example, a delay of 1, an Animation of 0.8 and an Animator of 1.5 give 2.5. Without a
        /// prefab it is just the delay.
        /// </summary>
        protected float OnTargetCellFxPrefabDuration {
            get {
                if (onTargetCellFxPrefab == null) {
                    return _usingDelay;
                }
                return _usingDelay + Mathf.Max(Boost.GetMaxAnimDuration(onTargetCellFxPrefab.GetComponent<Animation>()), Boost.GetMaxAnimatorDuration(onTargetCellFxPrefab));
            }
        }

        public float _usingDelay = 1f;

        override protected void onActivate() {
            base.onActivate();
            // A fresh controller is created on every activation, and DisableDamageController
            // releases it again.
            cellPosDmgController = cellPosDmgControllerFactory.CreateCellPositionDamagingController(DamageType.Boost, 0);
            cellPosDmgController.FinishQueueDamagingEventHandler += onFinishQueueDamagingEvent;
        }

        override protected void onDeactivate() {
            base.onDeactivate();
            DisableDamageController();
        }

        /// <summary>
        /// Teardown is skipped while _boostUsing is set or while the controller is still damaging.
        /// In that case the controller stays alive until its finish event clears it.
        /// </summary>
        private void DisableDamageController() {
            if (_boostUsing) { return; }
            if (cellPosDmgController == null || cellPosDmgController.Damaging) { return; }
            cellPosDmgController.FinishQueueDamagingEventHandler -= onFinishQueueDamagingEvent;
            cellPosDmgController.Reset();
            cellPosDmgController.DestroySelf();
            cellPosDmgController = null;
        }

        override protected void OnTouchUp(CellPosition cellPos) {
            base.OnTouchUp(cellPos);

            // With no controller (never activated, or already finished), nothing can be queued, so
            // the boost breaks itself.
            if (cellPosDmgController == null) {
                breakeSelf();
                return;
            }

            // Only the targets that may be damaged are queued in the controller.
            var targetCellPositions = getTargetCellPositions(cellPos);
            for (int i = 0; i < targetCellPositions.Count; i++) {
                if (CheckForDamageAllowance(targetCellPositions[i])) {
                    cellPosDmgController.AddCellPos(targetCellPositions[i]);
                }
            }
            
            // The loop runs over a copy, so removing entries from targetCellPositions inside
            // ForEach does not change the list being iterated. Afterwards targetCellPositions
            // holds only the allowed targets.
            List<CellPosition> damagedCells = new List<CellPosition>(targetCellPositions);
            damagedCells.ForEach((b) => {
                if (!CheckForDamageAllowance(b)) {targetCellPositions.Remove(b); }
            });


            // With no allowed targets the boost just deactivates. With queued cells it starts the
            // delayed damage, spawns the effect and reports use. Otherwise it breaks itself.
            if (targetCellPositions.Count <= 0) {
                deactivate();                
            } else if (cellPosDmgController.Count > 0) {
                StartCoroutine(Damage(targetCellPositions, _usingDelay));
                onDamaging(cellPos);
                onUsing();
            } else {
                breakeSelf();
            }
        }

        /// <summary>
        /// Returns false for a null position or an empty cell. The block check only looks at the
        /// top block's model type, not at blocks it decorates.
        /// </summary>
        protected bool CheckForDamageAllowance(CellPosition pos) {
            if (pos == null || pos.cell == null) {
                return false;
            }
            if (pos.cell.block != null) {
                foreach (var damageableType in damageableIndestructibleBlocks) {
                    if (pos.cell.block.blockModel.Type == damageableType) {
                        return true;
                    }
                }
            }

            return pos.IsDamageable;
        }

        override protected void updateHelp(CellPosition cellPos, CellPosition prevCellPos) {
            base.updateHelp(cellPos, prevCellPos);
        }

        override protected void hideHelp(CellPosition prevCell) {
            base.hideHelp(prevCell);
        }

        protected virtual void onDamaging(CellPosition cellPos) {
            if (cellPos != null && onTargetCellFxPrefab != null) {
                Transform tr = Instantiate(onTargetCellFxPrefab);
                tr.parent = transform;
                tr.transform.position = cellPos.transform.position;
            }
        }

        /// <summary>
        /// The base returns an empty list, so a subclass that does not override this never damages
        /// anything, and OnTouchUp simply deactivates.
        /// </summary>
        protected virtual List<CellPosition> getTargetCellPositions(CellPosition cellPos) {
            List<CellPosition> targetCellPositions = new List<CellPosition> {};
            return targetCellPositions;
        }

        /// <summary>
        /// View names whose blocks are told to skip their death animation when this boost damages
        /// them.
        /// </summary>
        private static readonly HashSet<string> unUseAnimationOnDeath = new HashSet<string>
        {
            "blueBlock",
            "cyanBlock",
            "greenBlock",
            "purpleBlock",
            "redBlock",
            "yellowBlock"
        };

        /// <summary>
        /// Waits the delay first, so the on-target effect can play before damage is applied. Then
        /// it turns off death animations for the listed views and waits for DamagingManager to
        /// finish before completing the action.
        /// </summary>
        protected IEnumerator Damage(List<CellPosition> cellPositions, float delay) {
            yield return new WaitForSeconds(delay);

            for (int i = cellPositions.Count - 1; i >= 0; i--)
            {
                var curPos = cellPositions[i];
                if (curPos.cell != null && curPos.cell.block != null && curPos.cell.block.view != null
                    && unUseAnimationOnDeath.Contains(curPos.cell.block.blockModel.View))
                {
                    curPos.cell.block.view.UseAnimationOnDeath = false;
                }
            }

            yield return _inGameCycleController.DamagingManager.DamageCellPositionsCoroutine(cellPositions, DamageType.Boost, false, false, true);

            onActionComplete();
        }

        /// <summary>
        /// Unsubscribes and drops the controller, so the finish event completes the action at most
        /// once per controller.
        /// </summary>
        void onFinishQueueDamagingEvent(CellPositionDamagingController _cellPosDmgController) {
            cellPosDmgController.FinishQueueDamagingEventHandler -= onFinishQueueDamagingEvent;
            cellPosDmgController = null;
            onActionComplete();
        }
    }
}
