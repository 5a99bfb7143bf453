/*
 * Limits the generator boost to the level's fixed spawn cells, when the level lists any.
 */
using Assets.Modules.utils;
using Assets.Scripts.inGame;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.Utils.MVVMUtils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.inGame.boosts.concreteBoosts
{
    public class SetConcreteBlockGeneratorBoostFiltered : SetConcreteBlockGeneratorBoost
    {
        /// <summary>
        /// Built the first time a cell is validated and kept afterwards.
        /// </summary>
        HashSet<CellPosition> fixedPositionSpawn = null;
        /// <summary>
        /// singleCells is always passed as false, so the second pass of GetDstCellPos applies the
        /// same neighbour rule as the first. Example: with spawn cells listed at [1,2] and [4,4],
        /// only those two positions can pass. With none listed, only the base rules apply.
        /// </summary>
        protected override bool ValidateCellPos(CellPosition cellPos, bool singleCells = false) {

            if(fixedPositionSpawn == null) {
                fixedPositionSpawn = new HashSet<CellPosition>();
                ingameCycleController.CurrentLvl.InGame.SpawnCellPositions.ForEach(cpModel =>
                {
                    fixedPositionSpawn.Add(grid[cpModel.columm, cpModel.row]);
                });
            }

            if(fixedPositionSpawn.Count > 0) {
                return base.ValidateCellPos(cellPos, false) && fixedPositionSpawn.Contains(cellPos);
            }
            return base.ValidateCellPos(cellPos, false);
        }
    }
}
