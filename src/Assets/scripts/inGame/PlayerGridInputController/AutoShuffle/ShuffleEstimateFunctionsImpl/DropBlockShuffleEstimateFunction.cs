/*
 * Scores a swap by its effect on win-condition blocks that are Dynamic and have a negative
 * LifeCount. It finds the topmost damaged row in every column and adds a weight for each target
 * block layer anywhere below it in that column. For vertical swaps it also adds a weight for
 * target blocks in the lower of the two cells and subtracts one for those in the upper cell. Every
 * weight is k times the progress multiplier shared with
 * DamageTargetElementShuffleEstimateFunction.
 */
using Assets.scripts.inGame;
using Assets.scripts.inGame.shuffle;
using System;
using System.Collections.Generic;
using Assets.Modules.utils.TypeUtils;
using Assets.Scripts.inGame.grid;
using UnityEngine;

namespace Assets.Scripts.inGame.PlayerGridInputController.AutoShuffle.ShuffleEstimateFunctionsImpl
{
    public class DropBlockShuffleEstimateFunction : IShuffleEstimateFunction
    {
        private readonly float k;
        
        private readonly HashSet<int> targetBlockIds;
        private readonly InGameGrid grid;
        private readonly InGameResource resource;
        
        public DropBlockShuffleEstimateFunction(float k, BlockModelBank blockModelBank, IEnumerable<WinCondition> winConditions, InGameGrid grid
	        , InGameResource resource)
        {
	        this.k = k;
	        this.grid = grid;
	        this.resource = resource;
	        targetBlockIds = new HashSet<int>();
	        var winConditionsList = winConditions.CastTo();
	        for (int i = 0; i < winConditionsList.Count; i++)
	        {
		        var blockWinCondition = winConditionsList[i] as WinConditionGetSomeBlock;
		        if (blockWinCondition == null)
			        continue;

		        var targetBlockWinCondition = (BlockWinConditionModel)blockWinCondition.winConditionModel;
		        BlockModel targetBlockModel = blockModelBank.getModelById(targetBlockWinCondition.TargetBlock) as BlockModel;
		        // Only blocks with a negative LifeCount that are also Dynamic count here. Targets
		        // with a positive LifeCount are the ones
		        // DamageTargetElementShuffleEstimateFunction collects.
		        if (targetBlockModel != null && targetBlockModel.LifeCount < 0 && targetBlockModel.Dynamic)
			        targetBlockIds.Add(targetBlockModel.Id);
	        }
        }

        public string DebugName => "dropBlock";

        public float Estimate(ShuffleDescription shuffle, List<CellPosition> damagedCellPositions)
        {
	        float estimate = 0;
			var kOnGameProgress = DamageTargetElementShuffleEstimateFunction.KOnGameProgress(resource);
			
			// Keyed by column, this keeps the damaged position with the smallest row. For example,
			// damage at rows 5 and 3 in column 2 keeps row 3.
			Dictionary<int, CellPosition> highestColPoses = new Dictionary<int, CellPosition>();
			for (int i = 0; i < damagedCellPositions.Count; i++)
			{
				CellPosition cellPosition = damagedCellPositions[i];

				//ищем самые высокие повреждения в столбцах
				CellPosition prevCellPosition;
				if (!highestColPoses.TryGetValue(cellPosition.currentSectorLocalCol, out prevCellPosition))
				{
					highestColPoses.Add(cellPosition.currentSectorLocalCol, cellPosition);
				}
				else
				{
					if (cellPosition.currentSectorLocalRow < prevCellPosition.currentSectorLocalRow)
					{
						highestColPoses[cellPosition.currentSectorLocalCol] = cellPosition;
					}
				}
			}

			foreach (var pos in highestColPoses.Values)
			{
				//в каждом столбце ищем цель в клетках под ним, через которую может упасть повреждение вниз
				for (int row = pos.currentSectorLocalRow + 1; row < grid.height; ++row)
				{
					var bottomPos = grid[pos.currentSectorLocalCol, row];
					if (bottomPos == null || bottomPos.cell == null || bottomPos.cell.block == null)
						continue;
			
					for (Block block = bottomPos.cell.block; block != null; block = block.decoratedBlock)
					{
						if (targetBlockIds.Contains(block.blockModel.Id))
							estimate += k * kOnGameProgress;
					}
				}
			}
			
			// Horizontal swaps skip this part. For a vertical swap, the cell with the larger row
			// is treated as the lower one and the other as the higher one.
			if (shuffle.TargetCellPosition.currentSectorLocalRow - shuffle.SourceCellPosition.currentSectorLocalRow != 0)
			{
				// если в нижней клетке шафла есть целевой блок, даем плюс к эстимейту
				var lowerPosition = shuffle.TargetCellPosition.currentSectorLocalRow >
				                     shuffle.SourceCellPosition.currentSectorLocalRow
					? shuffle.TargetCellPosition
					: shuffle.SourceCellPosition;
				if (lowerPosition != null && lowerPosition.cell != null && lowerPosition.cell.block != null)
				{
					for (Block block = lowerPosition.cell.block; block != null; block = block.decoratedBlock)
					{
						if (targetBlockIds.Contains(block.blockModel.Id))
							estimate += k * kOnGameProgress;
					}
				}
				
				// если в верхней клетке шафла есть целевой блок, даем минус к эстимейту
				var higherPosition = shuffle.TargetCellPosition.currentSectorLocalRow <
				                    shuffle.SourceCellPosition.currentSectorLocalRow 
					? shuffle.TargetCellPosition
					: shuffle.SourceCellPosition;
				// A target block in the higher cell subtracts the same weight. So one target layer
				// in each swap cell cancels out to zero.
				if (higherPosition != null && higherPosition.cell != null && higherPosition.cell.block != null)
				{
					for (Block block = higherPosition.cell.block; block != null; block = block.decoratedBlock)
					{
						if (targetBlockIds.Contains(block.blockModel.Id))
							estimate -= k * kOnGameProgress;
					}
				}
			}
			return estimate;
        }
    }
}
