using System.Collections.Generic;
using Assets.scripts.inGame.shuffle;

namespace Assets.Scripts.inGame.PlayerGridInputController.AutoShuffle
{
    /// <summary>
    /// One term of the automatic player's score for a possible swap, from the swap and the cells it
    /// would damage; the terms of all functions are added up.
    /// </summary>
    public interface IShuffleEstimateFunction
    {
        string DebugName { get; }

        float Estimate(ShuffleDescription shuffle, List<CellPosition> damagedCellPositions);
    }
}
