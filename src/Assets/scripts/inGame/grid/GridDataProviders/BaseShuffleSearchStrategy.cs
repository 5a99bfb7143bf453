/*
 * Base component for strategies that judge a swap of two cells within one GridSector.
 */
using Assets.scripts.inGame.shuffle;
using UnityEngine;

namespace Assets.scripts.inGame.grid.GridDataProviders
{
    public abstract class BaseShuffleSearchStrategy : MonoBehaviour
    {
        public abstract ShuffleDescription SearchShuffle(InGame.GridSector sector, CellPosition sourceCell, CellPosition targetCell);
    }
}
