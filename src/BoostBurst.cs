/*
 * Targets the touched cell plus two width-1 strips through it, which the damaging boost then
 * filters and damages.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.boosts;

public class BoostBurst : LocalDamagingBoost {

    override protected List<CellPosition> getTargetCellPositions(CellPosition cellPos) {
        List<CellPosition> targetCellPositions = base.getTargetCellPositions(cellPos);
        
        // The two getCellPositionInStrip calls differ only in their boolean flag. The results are
        // appended without removing duplicates.
        targetCellPositions.AddRange(grid.getCellPositionInStrip(cellPos, 1, true));
        targetCellPositions.AddRange(grid.getCellPositionInStrip(cellPos, 1, false));
        
        return targetCellPositions;
    }

}
