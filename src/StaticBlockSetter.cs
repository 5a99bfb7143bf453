/*
 * Places a list of blocks into one board cell. Blocks are either stacked on top, or nested under
 * the cell's deepest decorated block. The cell's current blocks can be destroyed first. The target
 * position is locked during placement and unlocked afterwards. An empty list or missing cell
 * returns without touching the lock.
 */
using System.Collections.Generic;

public class StaticBlockSetter
{
    public static void SetBlocks(List<Block> blocks, CellPosition dstCellPos, bool removeOldBlocks = false,
        bool setOnTop = false, bool silentDestroy=false)
    {
        if (blocks == null || blocks.Count == 0)
        {
            return;
        }

        if (dstCellPos == null || dstCellPos.cell == null)
        {
            return;
        }

        dstCellPos.IsLock = true;

        if (removeOldBlocks)
        {
            // Each existing block is destroyed, passing silentDestroy through.
            dstCellPos.cell.BlockStack.ForEach(block => block.destroySelf(silentDestroy));
        }

        if (setOnTop)
        {
            AddBlockOnTop(blocks, dstCellPos);
        }
        else
        {
            AddBlockUnderBottom(blocks, dstCellPos);
        }

        dstCellPos.IsLock = false;
    }

    private static void AddBlockOnTop(List<Block> blocksList, CellPosition dstCellPos)
    {
        // Works on a reversed copy, so the caller's list is untouched and blocks reach SetBlock
        // from last to first. If SetBlock returns a block, the placed block is set to decorate it.
        List<Block> blocks = new List<Block>(blocksList);
        blocks.Reverse();
        while (blocks.Count > 0)
        {
            Block block = blocks[0];
            Block b = dstCellPos.cell.SetBlock(block);
            if (b != null)
            {
                block.setDecoratedBlock(b);
            }
            blocks.RemoveAt(0);
        }
    }

    private static void AddBlockUnderBottom(List<Block> blocksList, CellPosition dstCellPos)
    {
        // Takes blocks in list order. Each one is attached under the cell's current last decorated
        // block, or set directly when the cell has none.
        List<Block> blocks = new List<Block>(blocksList);
        while (blocks.Count > 0)
        {
            Block block = blocks[0];
            Block b = dstCellPos.cell.GetLastDecoratedBlock();
            if (b != null)
            {
                b.setDecoratedBlock(block);
            }
            else
            {
                dstCellPos.cell.SetBlock(block);
            }
            blocks.RemoveAt(0);
        }
    }
}
