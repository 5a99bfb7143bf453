/*
 * A bot input controller that chooses its own swap whenever ComputeShuffle runs. On init it builds
 * a fixed list of weighted estimate functions, and ComputeShuffle asks GetShuffle for the best
 * available swap and plays it. GetShuffle first simulates every swap with ProcessShuffle: it swaps
 * the blocks on the grid, collects the positions that swap would damage, and swaps them back. Only
 * after all swaps are simulated does it sum each function's estimate and take the highest total.
 * deinit releases the damaging-controller factory and empties the function list, so init must run
 * again before estimates are computed.
 */
using Assets.Modules.utils.TypeUtils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.InputController;
using Assets.Scripts.inGame.PlayerGridInputController.AutoShuffle;
using Assets.Scripts.inGame.PlayerGridInputController.AutoShuffle.ShuffleEstimateFunctionsImpl;
using Assets.scripts.inGame.boosts;
using Assets.scripts.inGame.blockChain;
using Assets.Scripts.inGame.PlayerGridInputController;
using Assets.scripts.inGame.shuffle;
using Assets.scripts.inGame.shuffle.shuffleCombo;
using Assets.Scripts.inGame.shuffle.shuffleCombo;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Assets.Scripts.inGame.PlayerGridInputController
{
    public class AutoShufflePlayerGridInputController : BotPlayerGridInputController
    {
        /// <summary>
        /// When set in the inspector, the per-function scores and the total for every swap are
        /// written to DebugConsole.
        /// </summary>
        [SerializeField]
        private bool IsLog;
        
	    private List<IShuffleEstimateFunction> estimateFunctions;

        /// <summary>
        /// Looked up through SceneComponentProvider on every access rather than cached.
        /// </summary>
        private CellPositionDamagingControllerFactory cellPosDmgControllerFactory
            => (CellPositionDamagingControllerFactory)SceneComponentProvider.GetComponent(typeof(CellPositionDamagingControllerFactory));

        public override void init(Scripts.inGame.grid.InGameGrid grid, BoostSwitcher boostController)
        {
            base.init(grid, boostController);
            cellPosDmgControllerFactory.Init(inGameCycleController.Grid, inGameCycleController.singleDamage);

            // A time resource is preferred over a step resource. If the level has neither, the
            // progress multiplier in the target-based functions stays at 1.
            var timeInGameRes = inGameCycleController.CurrentInGameResources.CastTo(typeof(InGameResourceTime));
            var stepInGameRes = inGameCycleController.CurrentInGameResources.CastTo(typeof(InGameResourceStep));

            var inGameResource = timeInGameRes.Count > 0 
                ? timeInGameRes[0] as InGameResource 
                : stepInGameRes.Count > 0 
                    ? stepInGameRes[0] as InGameResource 
                    : null;
            
            // Weights are 0.2 per damaged position and 2 per dynamic target block layer below the
            // damage or in the swap. Each target cell or block layer hit is worth 2, and the
            // concrete-element and bonus functions use 1 and 2. The scores are simply added, so
            // these weights set their relative importance.
            estimateFunctions = new List<IShuffleEstimateFunction>()
            {
	            new MaxDamageShuffleEstimateFunction(0.2f)
	            , new DropBlockShuffleEstimateFunction(2f, inGameCycleController.BlockModelBank
		            , inGameCycleController.CurrentWinConditions, inGameCycleController.Grid
		            , inGameResource)
	            , new DamageTargetElementShuffleEstimateFunction(2f
		            , inGameCycleController.CellModelBank, inGameCycleController.BlockModelBank
		            , inGameCycleController.CurrentWinConditions, inGameResource)
	            , new DamageConcreteElementShuffleEstimateFunction(1f, inGameCycleController.BlockModelBank)
	            , new CreateBonusShuffleEstimateFunction(2f)
            };
        }

        public override void deinit()
        {
            base.deinit();

            cellPosDmgControllerFactory.Deinit();
            estimateFunctions.Clear();
        }

	    protected override void ComputeShuffle()
        {
	        DoShuffle(GetShuffle());
        }

        private ShuffleDescription GetShuffle()
        {
            List<ShuffleDescription> shuffles = inGameCycleController.ShuffleGridData.ExistsShuffles;
            // With no swaps available, an error is logged and null is passed on to DoShuffle.
            if (shuffles == null || shuffles.Count <= 0)
            {
                Debug.LogError("ept2");
                return null;
            }

            // With randomShuffleChance at 0 the random pick never runs; a positive value is the
            // chance of playing a random swap instead.
            float randomShuffleChance = 0f;
            if (UnityEngine.Random.value < randomShuffleChance)
            {
                // Rounding spreads the index over 0..Count-1, with the first and last index half
                // as likely as the others.
                var index = Mathf.RoundToInt(UnityEngine.Random.value * (shuffles.Count - 1));
                return shuffles[index];
            }
            
            Dictionary<ShuffleDescription, float> estimatesDictionary = new Dictionary<ShuffleDescription, float>();
            for (int i = 0; i < shuffles.Count; i++)
            {
	            ShuffleDescription shuffle = shuffles[i];
	            // ShuffleDescription is a dictionary key, so the same instance appearing twice in
	            // ExistsShuffles would make Add throw.
	            estimatesDictionary.Add(shuffle, 0f);
            }

            Dictionary<ShuffleDescription, List<CellPosition>> shuffleDamagedCellPositionsMap
	            = new Dictionary<ShuffleDescription, List<CellPosition>>();
            // All swaps are simulated before any estimate runs, so every function sees the grid
            // already restored to its unswapped state.
            for (int i = 0; i < shuffles.Count; i++)
            {
	            ShuffleDescription shuffle = shuffles[i];
	            shuffleDamagedCellPositionsMap.Add(shuffle, ProcessShuffle(shuffle));
            }
            
            Dictionary<ShuffleDescription, string> logKsums = null;
            if (IsLog)
            {
                logKsums = new Dictionary<ShuffleDescription, string>();
            }
            for (int i = 0; i < shuffles.Count; i++)
            {
	            ShuffleDescription shuffle = shuffles[i];

                StringBuilder sb = null;
                if (IsLog)
                {
                    sb = new StringBuilder();
                }

                for (int j = 0; j < estimateFunctions.Count; j++)
	            {
		            var estimateFunction = estimateFunctions[j];

		            var estimate = estimateFunction.Estimate(shuffle, shuffleDamagedCellPositionsMap[shuffle]);
		            estimatesDictionary[shuffle] += estimate;
		            if (IsLog)
		            {
			            sb.Append(estimateFunction.DebugName);
			            sb.Append(":");
			            sb.Append(estimate);
			            sb.Append(" | ");
		            }
	            }
                
                if (IsLog)
                {
                    logKsums.Add(shuffle, sb.ToString());
                }
            }

			if (IsLog)
			{
				foreach (var pair in estimatesDictionary)
				{
					// Each entry prints as [sourceLocalCol(globalCol):localRow(globalRow)]->[the
					// same for the target], followed by the per-function scores and the total.
					var name = String.Format("[{0}({1}):{2}({3})]->[{4}({5}):{6}({7})]"
						, pair.Key.SourceCellPosition.currentSectorLocalCol, pair.Key.SourceCellPosition.globalCol
						, pair.Key.SourceCellPosition.currentSectorLocalRow, pair.Key.SourceCellPosition.globalRow
						
						, pair.Key.TargetCellPosition.currentSectorLocalCol, pair.Key.TargetCellPosition.globalCol
						, pair.Key.TargetCellPosition.currentSectorLocalRow, pair.Key.TargetCellPosition.globalRow
					);
					DebugConsole.Log(name + " => " + logKsums[pair.Key] + pair.Value);
				}
			}
            
            KeyValuePair<ShuffleDescription, float> maxKs = new KeyValuePair<ShuffleDescription, float>();
            bool isFirst = true;
            foreach (var pair in estimatesDictionary) 
            {
                if (isFirst)
                {
                    isFirst = false;
                    maxKs = pair;
                    continue;
                }
                // On equal totals, the later entry in enumeration order replaces the current
                // maximum.
                maxKs = maxKs.Value > pair.Value ? maxKs : pair;
            }
			
            return maxKs.Key;
        }

        private List<CellPosition> ProcessShuffle(ShuffleDescription shuffle)
        {
	        HashSet<CellPosition> cellPositions = null;
	        
	        // Both positions are locked only while shuffleBlocks runs with zero duration. The
	        // identical swap below puts the blocks back, so any path added between the two swaps
	        // must still reach the restoring swap.
	        shuffle.SourceCellPosition.IsLock = true;
			shuffle.TargetCellPosition.IsLock = true;
			grid.shuffleBlocks(shuffle.SourceCellPosition, shuffle.TargetCellPosition, 0f, false);
			shuffle.SourceCellPosition.IsLock = false;
			shuffle.TargetCellPosition.IsLock = false;
			
			// Combo swaps take their affected positions from the combo itself. Plain swaps load
			// the positions of the matched figures on either side into a Match3 damaging
			// controller.
			if (shuffle.IsCombo)
			{
				AbstractShuffleCombo combo = shuffle.ComboSelector.ComboFactory.CreateCombo(shuffle.SourceCellPosition, shuffle.TargetCellPosition, false);
				cellPositions = combo.GetAffectedCellPositions();
			}
			else
			{
				CellPositionDamagingController cellPosDmgController = cellPosDmgControllerFactory.CreateCellPositionDamagingController(DamageType.Match3, 0);
				
				if (shuffle.FigureWithSourceCellPosition != null)
				{
					// Figures on both sides may share positions. The collected result is a
					// HashSet, so shared positions end up once.
					shuffle.FigureWithSourceCellPosition.cellPositions.ForEach((cellPos) => {cellPosDmgController.AddCellPos(cellPos, false);});
				}
				if (shuffle.FigureWithTargetCellPosition != null)
				{
					shuffle.FigureWithTargetCellPosition.cellPositions.ForEach((cellPos) => {cellPosDmgController.AddCellPos(cellPos, false);});
				}
				
				cellPositions = GetDamagedCellPositions(cellPosDmgController);
				
				// The temporary controller is reset and destroyed before the grid is swapped back.
				cellPosDmgController.Reset();
				cellPosDmgController.DestroySelf();
			}

			shuffle.SourceCellPosition.IsLock = true;
			shuffle.TargetCellPosition.IsLock = true;
			grid.shuffleBlocks(shuffle.SourceCellPosition, shuffle.TargetCellPosition, 0f, false);
			shuffle.SourceCellPosition.IsLock = false;
			shuffle.TargetCellPosition.IsLock = false;

			// Returned as a list of distinct positions, in the HashSet's enumeration order.
			return new List<CellPosition>(cellPositions);
        }
        
        /// <summary>
        /// Combines the positions registered on the controller with those CalcNearestCellPositions
        /// reports. A position found by both sources appears once.
        /// </summary>
        private HashSet<CellPosition> GetDamagedCellPositions(CellPositionDamagingController cellPosDmgController)
		{
			HashSet<CellPosition> positions = new HashSet<CellPosition>();
	        var stickyBombCellPositions = cellPosDmgController.GetAllCellPositions();
            foreach (var cp in stickyBombCellPositions)
            {
	            positions.Add(cp);
            }

            var affectedCellPositions = cellPosDmgController.CalcNearestCellPositions();
            foreach (var cp in affectedCellPositions)
            {
	            positions.Add(cp);
            }
            
            return positions;
        }
	}
}
