/*
 * Base component for strategies that judge a swap of two cells against a whole InGameGrid.
 */
using Assets.scripts.inGame.shuffle;
using Assets.Scripts.inGame.grid;
using UnityEngine;

namespace Assets.scripts.inGame.grid.GridDataProviders
{
    public abstract class AbstractShuffleSearchStrategy : MonoBehaviour
    {
        public abstract ShuffleDescription SearchShuffle(InGameGrid grid, CellPosition sourceCell, CellPosition targetCell);
    }
}
