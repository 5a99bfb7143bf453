/*
 * Reduces the lists of cells and blocks at one position to five integers returned through out
 * parameters.
 */
using System.Collections.Generic;

namespace Assets.scripts.inGame.AdaptiveGameplay
{
    public interface IAdaptivityModelConverter
    {
        void ConvertCellPositionElements( List<Cell> cells, List<Block> blocks,
            out int cellType, out int cellDecoratorType, out int blockType, out int blockDecoratorType, out int movesTOAction );
    }
}
