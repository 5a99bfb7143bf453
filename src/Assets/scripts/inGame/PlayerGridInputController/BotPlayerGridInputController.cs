/*
 * Base for computer players that choose their own swaps. On init it hooks into the scene's
 * ShuffleInGameCycleController and asks the subclass to compute a move at each StartStep. It plays
 * a chosen move through the same OnTouchDown path that input uses. Subclasses implement
 * ComputeShuffle and pass their result to DoShuffle.
 */
using Assets.scripts.inGame.boosts;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame.shuffle;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.InputController;
using System;
using System.Collections.Generic;
using Assets.Scripts.inGame.grid;
using UnityEngine;

namespace Assets.Scripts.inGame.PlayerGridInputController {

    public abstract class BotPlayerGridInputController : ShufflePlayerGridInputController {

        /// <summary>
        /// Set in the Inspector. When true, every StartStep first checks the current sector and
        /// throws if any existing cell has no block.
        /// </summary>
        [SerializeField]
        private bool isThrowExceptionOnHoleyGrid;

        public float RandomStepChance {
            get; set;
        }

        /// <summary>
        /// Looked up through SceneComponentProvider on every access rather than cached; the cast
        /// throws if the component found is of another type.
        /// </summary>
        protected ShuffleInGameCycleController inGameCycleController {
            get { return (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)); }
        }

        public override void init(InGameGrid grid, BoostSwitcher boostController) {
            base.init(grid, boostController);

            inGameCycleController.StartStep += OnStartUserInterventionAwaiting;
            inGameCycleController.FinishStepEvent += OnFinishStep;
        }

        public override void deinit() {
            base.deinit();
            inGameCycleController.StartStep -= OnStartUserInterventionAwaiting;
            inGameCycleController.FinishStepEvent -= OnFinishStep;
        }

        private void OnStartUserInterventionAwaiting() {
            if (isThrowExceptionOnHoleyGrid) {
                List<CellPosition> list = inGameCycleController.Grid.currentSector.allCellPositionList;
                for (int i = list.Count - 1; i >= 0; --i) {
                    CellPosition cellPos = list[i];
                    if (cellPos.cell != null && cellPos.cell.block == null) {
                        throw new Exception("Holey grid");
                    }
                }
            }

            ComputeShuffle();
        }

        private void OnFinishStep(AbstractInGameCycleController.UserIntervention lastUserIntervention) {
        }

        protected abstract void ComputeShuffle();

        /// <summary>
        /// Passes the source cell and then the target cell to OnTouchDown; a null shuffle does
        /// nothing.
        /// </summary>
        protected void DoShuffle(ShuffleDescription shuffle) {
            if (shuffle != null) {
                OnTouchDown(shuffle.SourceCellPosition);
                OnTouchDown(shuffle.TargetCellPosition);
            }
        }
    }
}
