/*
 * Places a list of blocks into a target cell. An empty list, or a position without a cell, does
 * nothing. Otherwise, the position is locked for the duration, the existing stack is optionally
 * destroyed, the new blocks are added either on top or below the bottom, an optional effect is
 * spawned at the position, and the lock is released.
 */
using System.Collections.Generic;
using Assets.modules.utils.pool;
using UnityEngine;

public class BaseBlockSetter : AbstractBlockSetter {

    [SerializeField]
    public bool removeOldBlocks;
    [SerializeField]
    private bool setOnTop;
    [SerializeField]
    private bool silentDestroy;

    [SerializeField] private ObjectPoolWrapper fxPool;

    public override void setBlocks(List<Block> blocks, CellPosition dstCellPos)
    {
        if (blocks == null || blocks.Count == 0)
        {
            return;
        }

        if (dstCellPos == null || dstCellPos.cell == null)
        {
            return;
        }

        // Locked for the whole placement and released at the end.
        dstCellPos.IsLock = true;

        if (removeOldBlocks)
        {
            // Each block in the current stack is destroyed with the configured silent flag.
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

        if (fxPool != null)
        {
            // The effect is positioned only if the pool returned an object.
            var fx = fxPool.getObject<PoolableMonoBehaviour>();
            if (fx != null)
            {
                fx.transform.position = dstCellPos.transform.position;
            }
        }

        dstCellPos.IsLock = false;
    }

    void AddBlockOnTop(List<Block> blocks, CellPosition dstCellPos)
    {
        // Works on a reversed copy, so for [A, B, C] the cell receives C, then B, then A. Whatever
        // SetBlock returns becomes the decorated block of the newly set block.
        var tmp = new List<Block>(blocks);
        tmp.Reverse();
        while (tmp.Count > 0)
        {
            var block = tmp[0];
            var dBlock = dstCellPos.cell.SetBlock(block);
            if (dBlock != null)
            {
                block.setDecoratedBlock(dBlock);
            }
            tmp.RemoveAt(0);
        }
    }

    void AddBlockUnderBottom(List<Block> blocks, CellPosition dstCellPos)
    {
        var tmp = new List<Block>(blocks);
        while (tmp.Count > 0)
        {
            var block = tmp[0];
            // Each block is attached as the decorated block of the cell's current last decorated
            // block. If the cell has none, the block is set as the cell's block directly. With [A,
            // B] on a cell holding only X, A goes under X and B goes under whatever
            // GetLastDecoratedBlock then returns.
            var dBlock = dstCellPos.cell.GetLastDecoratedBlock();
            if (dBlock != null)
            {
                dBlock.setDecoratedBlock(block);
            }
            else
            {
                dstCellPos.cell.SetBlock(block);
            }
            tmp.RemoveAt(0);
        }
    }
}
