/*
 * Sets the animator's onBear flag when a bear cell outside the grid covers this ice cell's
 * position. The check is hooked to the grid's BuildComplete in Awake and runs two frames after
 * that event fires; cells that still have no position are skipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.scripts.inGame.gridElement.cells.view;
using Assets.Scripts.inGame;
using Assets.Modules.utils.singletone;
using Assets.Modules.utils;
using Assets.Scripts.inGame.grid;

namespace Assets.scripts.inGame.gridElement.cells.view {
    public class IceCellView : CellView {

        private InGameGrid grid {
            get {
                return SceneComponentProvider.GetComponent(typeof(InGameGrid))
                    as InGameGrid;
            }
        }

        protected override void Awake() {
            base.Awake();
            grid.BuildComplete += () => StartCoroutine(Grid_BuildComplete());
        }

        private IEnumerator Grid_BuildComplete() {
            yield return null;
            yield return null;

            if (cell == null || cell.cellPosition == null) {
                yield break;
            }
            var bears = grid.nonGridCells;
            // Scans nonGridCells from the end and stops at the first covering BearCell.
            for(int i = bears.Count - 1; i >= 0; i--) {
                var _cell = bears[i];
                if(_cell is BearCell && (_cell as BearCell).CoverCellPos(cell.cellPosition)) {
                    animator.SetBool("onBear", true);
                    yield break;
                }
            }
        }
    }
}
