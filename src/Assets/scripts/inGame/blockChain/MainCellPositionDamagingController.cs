/*
 * Handles the main chain and draws an outline around the positions it covers while highlight is
 * on. Each add or remove first drops the sub-controllers, which hides the outline. It then raises
 * its event, applies the base change, and rebuilds the sub-controllers, which redraws the outline
 * over the new set of positions. Damage hides the outline when damage begins.
 */
using System;
using System.Collections.Generic;

namespace Assets.scripts.inGame.blockChain
{
    public class MainCellPositionDamagingController : CellPositionDamagingController
    {
        public event Action<CellPositionDamagingController, CellPosition> startAddingCellPositionEventHandler;
        public event Action<CellPositionDamagingController> startRemovingCellPosEventHandler;
        private bool _highlight = false;
        /// <summary>
        /// When switching off, the outline is hidden before _highlight changes, because
        /// hideDamagingView does nothing once it is false. Switching on draws nothing until the
        /// next rebuild.
        /// </summary>
        public bool highlight { get => _highlight; set { if (value != _highlight) { if (!value) { this.hideDamagingView(this.GetAllCellPositions()); } this._highlight = value; } } }

        public override bool AddCellPos(CellPosition cellPos, bool forced = false)
        {
            RemoveSubCpDmgControllers();
            startAddingCellPositionEventHandler?.Invoke(this, cellPos);
            var res = base.AddCellPos(cellPos, forced);
            UnityEngine.Debug.LogError("IMPLEMENT ME: makeCarpet");
            AddSubCpDmgControllers(placeCarpet);
            return res;
        }

        public override bool RemoveCellPos(CellPosition cellPos)
        {
            RemoveSubCpDmgControllers();
            startRemovingCellPosEventHandler?.Invoke(this);
            var res = base.RemoveCellPos(cellPos);
            UnityEngine.Debug.LogError("IMPLEMENT ME: makeCarpet");
            AddSubCpDmgControllers(placeCarpet);
            return res;
        }

        /// <summary>
        /// Hides the outline only on the first Damage call, while Damaging is still false.
        /// </summary>
        public override bool Damage(bool makeCarpet = false)
        {
            if (!this.Damaging)
            {
                this.hideDamagingView(this.GetAllCellPositions());
            }
            return base.Damage(makeCarpet);
        }

        protected override void RemoveSubCpDmgControllers()
        {
            hideDamagingView(GetAllCellPositions());
            base.RemoveSubCpDmgControllers();
        }

        protected override void AddSubCpDmgControllers(bool makeCarpet)
        {
            base.AddSubCpDmgControllers(makeCarpet);
            showDamagingView(GetAllCellPositions());
        }

        private void hideDamagingView(List<CellPosition> cellPositions)
        {
            if (!this._highlight) { return; }
            cellPositions.ForEach((cellPos) =>
            {
                cellPos.Outline(0);

            });
        }

        /// <summary>
        /// Each position adds one to each of its four edges. Edges between rows go in vBoundMap and
        /// edges between columns go in hBoundMap. An edge counted twice lies between two covered
        /// positions, so it is not drawn. The bits are 1 for the edge at row+1, 2 for column+1, 4
        /// for the row edge and 8 for the column edge. For side-by-side cells (0,0) and (1,0), the
        /// shared edge hBoundMap[1,0] is 2, so the left cell gets 1+4+8=13 and the right cell gets
        /// 1+2+4=7. A position listed twice counts its own edges twice and loses its outline.
        /// </summary>
        private void showDamagingView(List<CellPosition> cellPositions)
        {
            if (!this._highlight) { return; }
            int[,] hBoundMap = new int[CellPositionDamagingController.grid.width + 1, CellPositionDamagingController.grid.height];
            int[,] vBoundMap = new int[CellPositionDamagingController.grid.width, CellPositionDamagingController.grid.height + 1];
            cellPositions.ForEach((cellPos) =>
            {
                vBoundMap[cellPos.currentSectorLocalCol, cellPos.currentSectorLocalRow + 1] += 1;
                hBoundMap[cellPos.currentSectorLocalCol + 1, cellPos.currentSectorLocalRow] += 1;
                vBoundMap[cellPos.currentSectorLocalCol, cellPos.currentSectorLocalRow] += 1;
                hBoundMap[cellPos.currentSectorLocalCol, cellPos.currentSectorLocalRow] += 1;
            });
            cellPositions.ForEach((cellPos) =>
            {
                int outlineValue = (vBoundMap[cellPos.currentSectorLocalCol, cellPos.currentSectorLocalRow + 1] > 1 ? 0 : 1) +
                    (hBoundMap[cellPos.currentSectorLocalCol + 1, cellPos.currentSectorLocalRow] > 1 ? 0 : 2) +
                    (vBoundMap[cellPos.currentSectorLocalCol, cellPos.currentSectorLocalRow] > 1 ? 0 : 4) +
                    (hBoundMap[cellPos.currentSectorLocalCol, cellPos.currentSectorLocalRow] > 1 ? 0 : 8);
                cellPos.Outline(outlineValue);
            });
        }
    }
}
