/*
 * Extends the shuffle prewin so AutoCompleting places extra blocks, each placement spending one
 * WinStepCount; placed blocks are then damaged and the collapse is solved. Handlers are detached
 * once each phase completes, so every prewin start subscribes afresh. When no blocks are placed,
 * the first such run only solves the collapse; a second consecutive one also sets WinStepCount to
 * zero.
 */
using System.Collections.Generic;
using Assets.Scripts.inGame;
using Assets.Scripts.inGame.fingerLine;
using Assets.Scripts.inGame.grid;
using UnityEngine;
using Assets.Modules.utils.singletone;

namespace Assets.scripts.inGame.InGameCycleController {
    public class CCInGameCycleController : ShuffleInGameCycleController {

		public AutoCompleting _autoCompleting;

		private bool _failurePrevWinStep;

        protected override void StartPreWin() {
            base.StartPreWin();
            if(_autoCompleting != null) {
                _autoCompleting.setAdditionalBlockEventHandler  += onSetAdditionalBlockEvent;
                _autoCompleting.setAdditionalBlocksCompleteEventHandler += onSetAdditionalBlocksCompleteEvent;
                // At most six per call: with WinStepCount 10 it asks for 6, with 4 it asks for 4.
                _autoCompleting.setAdditionalBlocks(Mathf.Min(WinStepCount, 6), Grid);
            }
        }

        private void onSetAdditionalBlockEvent(AutoCompleting _autoCompleting, CellPosition cellPos) {
			WinStepCount--;
        }

		private void onSetAdditionalBlocksCompleteEvent(AutoCompleting _autoCompleting, List<CellPosition> cellPositions) {
            _autoCompleting.setAdditionalBlockEventHandler -= onSetAdditionalBlockEvent;
            _autoCompleting.setAdditionalBlocksCompleteEventHandler -= onSetAdditionalBlocksCompleteEvent;
            int c = cellPositions.Count;
			// A successful placement clears the failure flag, so only back-to-back empty runs end
			// the remaining steps.
			if(c > 0) {
				_failurePrevWinStep = false;
				_autoCompleting.damageAdditionalBlocksCompleteEventHandler += onDamageAdditionalBlocksCompleteEvent;
                _autoCompleting.damageAdditionalBlocks(cellPositions, SubCellPositionDamagingControllerFactory);
			} else if(!_failurePrevWinStep) {
				_failurePrevWinStep = true;
                solveCollapse();
            } else {
				WinStepCount = 0;
                solveCollapse();
            }
		}

		private void onDamageAdditionalBlocksCompleteEvent(AutoCompleting _autoCompleting) {
            _autoCompleting.damageAdditionalBlocksCompleteEventHandler -= onDamageAdditionalBlocksCompleteEvent;
            solveCollapse();
        }
	}
}
