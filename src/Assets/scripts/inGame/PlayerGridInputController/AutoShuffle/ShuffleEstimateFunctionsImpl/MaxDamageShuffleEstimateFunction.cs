/*
 * Scores a swap purely by how many cell positions it damages, each worth k. With the weight 0.2
 * set by the controller, ten damaged positions give 2.
 */
using Assets.scripts.inGame.shuffle;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.inGame.PlayerGridInputController.AutoShuffle.ShuffleEstimateFunctionsImpl
{
    public class MaxDamageShuffleEstimateFunction : IShuffleEstimateFunction
    {
	    private readonly float k;

	    public MaxDamageShuffleEstimateFunction(float k)
	    {
		    this.k = k;
	    }
	    
	    public string DebugName => "maxDmg";

	    public float Estimate(ShuffleDescription shuffle, List<CellPosition> damagedCellPositions)
	    {
		    return damagedCellPositions.Count * k;
	    }
    }
}
