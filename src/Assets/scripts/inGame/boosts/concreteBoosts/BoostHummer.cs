/*
 * Hits only the touched cell, adding it to the base class's targets when that cell is present,
 * unlocked and damageable.
 */
using Assets.scripts.inGame.boosts;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.inGame.boosts.concreteBoosts {
    public class BoostHummer : LocalDamagingBoost {
        protected override List<CellPosition> getTargetCellPositions(CellPosition cellPos) {
			List<CellPosition> targetCellPositions = base.getTargetCellPositions(cellPos);

			if (checkCellPos(cellPos)) {
				targetCellPositions.Add(cellPos);
			}
			
			return targetCellPositions;
		}

		private bool checkCellPos(CellPosition cellPos) {
			return cellPos != null
				&& !cellPos.IsLock
				&& cellPos.IsDamageable;
		}
	}
}
