/*
 * Declares the carpet cell type and two static checks for whether carpet may spread from or into a
 * position. Both checks walk the decorated cell chain to look for a carpet layer and the decorated
 * block chain to look for a blocker. A block blocks carpet when its view appears in
 * blockingBlockViews or it has more than one life. Both checks return plain booleans and change no
 * state.
 */
using System.Collections.Generic;

namespace Assets.scripts.inGame
{
    [System.Serializable]
    public class CarpetCellModel : CellModel
    {
        public const string TYPE = "carpetCell";
        public const string VIEW = "carpetCellView";

        /// <summary>
        /// Views that stop carpet. The checks search this list linearly for each block in a chain.
        /// </summary>
        public static List<string> blockingBlockViews = new List<string>(){    
            "jb_box1",
            "jb_box2",
            "jb_box3",
            "jb_box4",
            "jb_box5",
            "jb_plague",
            "jellyBlockView",
            "pearl",
            "pearl2",
            "rockBlockView1",
            "rockBlockView2",
            "rockBlockView3",
            "basketBottomLeft",
            "basketBottomRight",
            "basketTopRight",
            "basketTopLeft",
            "statueBlockView1",
            "statueBlockView2",
            "statueBlockView3",
            "surpriseBlockView"
        };

        /// <summary>
        /// True only if some layer of the cell is carpet and no block layer blocks it. A position
        /// without a cell skips the first loop and returns false.
        /// </summary>
        public static bool CanUseCarpetFrom(CellPosition cellPos)
        {
            bool haveCarpet = false;
            for (Cell l_cell = cellPos.cell; l_cell != null; l_cell = l_cell.decoratedCell)
            {
                if(l_cell.cellModel.Type == TYPE)
                {
                    haveCarpet = true;
                    break;
                }
            }
            if (haveCarpet)
            {
                for (Block l_block = cellPos.cell.block; l_block != null; l_block = l_block.decoratedBlock)
                {
                    if (blockingBlockViews.Contains(l_block.blockModel.View) || l_block.lifeCount > 1)
                    {
                        haveCarpet = false;
                        break;
                    }
                }
            }
            return haveCarpet;
        }

        /// <summary>
        /// Refuses a missing cell, a cell already carrying carpet at any layer, or any blocking
        /// block layer. Otherwise carpet may be placed.
        /// </summary>
        public static bool CanGenerateCarpetInto(CellPosition cellPos)
        {
            Cell l_cell = cellPos.cell;
            if (l_cell == null)
            {
                return false;
            }
            for (; l_cell != null; l_cell = l_cell.decoratedCell)
            {
                if (l_cell.cellModel.Type == TYPE)
                {
                    return false;
                }
            }
            for (Block l_block = cellPos.cell.block; l_block != null; l_block = l_block.decoratedBlock)
            {
                if (blockingBlockViews.Contains(l_block.blockModel.View) || l_block.lifeCount > 1)
                {
                    return false;
                }
            }
            return true;
        }

    }
}
