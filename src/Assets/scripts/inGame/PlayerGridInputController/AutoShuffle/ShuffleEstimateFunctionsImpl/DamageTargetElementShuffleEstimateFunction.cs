/*
 * Scores a candidate swap by how many layers of win-condition target cells and blocks its damage
 * would hit. The constructor reads the level's win conditions once and stores the target model ids
 * in two sets. Estimate then walks the stacked cell and block layers at each damaged position and
 * adds a fixed weight for each matching layer. The weight is scaled by KOnGameProgress, which
 * other estimate functions also reuse.
 */
using System;
using System.Linq;
using Assets.scripts.inGame;
using Assets.scripts.inGame.shuffle;
using System.Collections.Generic;
using UnityEngine;
using Assets.Modules.utils.TypeUtils;

namespace Assets.Scripts.inGame.PlayerGridInputController.AutoShuffle.ShuffleEstimateFunctionsImpl
{
	public class DamageTargetElementShuffleEstimateFunction : IShuffleEstimateFunction
	{
		const float power = 4f;
		const float height = 3f;
		const float start = 1f;
		private readonly float k;
		
		private readonly HashSet<int> targetBlockIds;
		private readonly HashSet<int> targetCellIds;
		private readonly InGameResource resource;
		
		public DamageTargetElementShuffleEstimateFunction(float k, ModelBank cellModelBank, BlockModelBank blockModelBank, IEnumerable<WinCondition> winConditions
			, InGameResource resource)
		{
			this.k = k;
			this.resource = resource;
			
			targetCellIds = new HashSet<int>();
			targetBlockIds = new HashSet<int>();
			var winConditionsList = winConditions.CastTo();
			for (int i = 0; i < winConditionsList.Count; i++)
			{
				var cellWinCondition = winConditionsList[i] as Assets.Scripts.inGame.winCondition.getSomeCell.WinConditionGetSomeCell;

				if (cellWinCondition != null)
				{
					var targetCellWinCondition = (CellWinConditionModel)cellWinCondition.winConditionModel;
					CellModel targetCellModel = cellModelBank.getModelById(targetCellWinCondition.TargetCell) as CellModel;
					if (targetCellModel != null)
					{
						targetCellIds.Add(targetCellModel.Id);
					}
					continue;
				}
				
				var blockWinCondition = winConditionsList[i] as WinConditionGetSomeBlock;
				if (blockWinCondition != null)
				{
					var targetBlockWinCondition = (BlockWinConditionModel)blockWinCondition.winConditionModel;
					BlockModel targetBlockModel = blockModelBank.getModelById(targetBlockWinCondition.TargetBlock) as BlockModel;
					// Only block targets whose model still has a positive LifeCount are kept.
					// Other block targets are left out of this function's score.
					if (targetBlockModel != null && targetBlockModel.LifeCount > 0)
					{
						targetBlockIds.Add(targetBlockModel.Id);
					}
					continue;
				}
			}
		}
		
		public string DebugName
		{
			get
			{
				return "target";
			}
		}

		public float Estimate(ShuffleDescription shuffle, List<CellPosition> damagedCellPositions)
		{
			float estimate = 0;
			var kOnGameProgress = KOnGameProgress(this.resource);
			for (int i = 0; i < damagedCellPositions.Count; i++)
			{
				CellPosition cellPosition = damagedCellPositions[i];
				if (cellPosition == null || cellPosition.cell == null)
					continue;
			
				// Each decorated layer is checked separately, so a position whose cell chain holds
				// two target layers adds the weight twice.
				for (Cell cell = cellPosition.cell; cell != null; cell = cell.decoratedCell)
				{
					if (targetCellIds.Contains(cell.cellModel.Id))
						estimate += k * kOnGameProgress;
				}
				
				for (Block block = cellPosition.cell.block; block != null; block = block.decoratedBlock)
				{
					if (targetBlockIds.Contains(block.blockModel.Id))
						estimate += k * kOnGameProgress;
				}
			}
			
			return estimate;
		}

        /// <summary>
        /// The multiplier falls from 4 at ResourceProgress 0 to 1 at ResourceProgress 1. For
        /// example, 0.5 gives 0.5^4*3+1 = 1.1875. With no resource it stays at 1, so the weight is
        /// just k.
        /// </summary>
        public static float KOnGameProgress(InGameResource resource)
        {
	        if (resource != null)
	        {
		        return Mathf.Pow(1f - resource.ResourceProgress, power) * height + start;
	        }

	        return 1f;
        }
	}
}
