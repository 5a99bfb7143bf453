/*
 * Debug-only boost that logs the touched cell position, its chain of cells and its chain of blocks
 * on touch-up. Each line goes to the Unity console and to a debug-level toast. It reports use and
 * completion right after logging, without changing the grid.
 */
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.boosts;
using Assets.scripts.inGame.gridElement.blocks;
using System;
using UnityEngine;

public class BoostCellChecker : LocalBoost
{
    public override bool IsDebugBoost { get { return true; } }

    protected override void OnTouchUp(CellPosition cellPos)
    {
        base.OnTouchUp(cellPos);
        WriteCellPositionInfo(cellPos);
        onUsing();
        onActionComplete();
    }

    protected void WriteCellPositionInfo(CellPosition cp)
    {
        if (cp == null)
        {
            WriteIt("CellPosition is null");
            return;
        }

        // c and r show the sector-local column and row, with the global column and row in
        // parentheses.
        WriteIt(string.Format("CellPosition | name: {0} | c: {1} ({2}) r: {3}({4})| IsLock: {5} | position: {6}",
                            cp.name, cp.currentSectorLocalCol, cp.globalCol, cp.currentSectorLocalRow, cp.globalRow, cp.IsLock, cp.transform.position)
                            );

        WriteCellInfo(cp.cell);

    }

    /// <summary>
    /// Recurses through decoratedCell. A missing cell deeper in the chain is silent; only a missing
    /// top-level cell is logged.
    /// </summary>
    protected void WriteCellInfo(Cell c, bool decorated = false)
    {
        if (c == null)
        {
            if (!decorated)
            {
                WriteIt("Cell is null");
            }
            return;
        }

        WriteIt(string.Format("{0}Cell | name: {1} | cellModel.Type: {2} | cellModelView: {3} | lockBit: {4} | lifeCount: {5} | position: {6}",
                            decorated ? "Decorated" : string.Empty,
                            c.name, c.cellModel.Type, c.cellModel.View, c.LockBit,
                            c.lifeCount,
                            c.transform.position)
                            );


        // Blocks are logged only for the top cell, not for any decorated cell beneath it.
        WriteCellInfo(c.decoratedCell, true);

        if (!decorated)
        {
            WriteBlockInfo(c.block);
        }

    }

    /// <summary>
    /// Recurses through decoratedBlock, following the same rule as WriteCellInfo: only a null
    /// top-level block produces a line.
    /// </summary>
    protected void WriteBlockInfo(Block b, bool decorated = false)
    {
        if (b == null)
        {
            if (!decorated)
            {
                WriteIt("Block is null");
            }
            return;
        }

        // The value labelled IsMatchingBlocked is read from b.isCollapsing.
        WriteIt(string.Format("{0}Block | name: {1} | blockmodel.Type: {2} | blockModel.View: {3} | damageBypass: {4} | dynamic: {5} | IsMatchingBlocked: {6} | lifeCount: {7} | linkBit: {8} | position: {9}",
                    decorated ? "Decorated" : string.Empty,
                    b.name, b.blockModel.Type, b.blockModel.View, b.damageBypass, b.dynamic, b.isCollapsing, b.lifeCount, b.linkBit,
                    b.transform.position)
                    );

        WriteBlockInfo(b.decoratedBlock, true);
        
    }

    protected void WriteIt(string str)
    {
        Debug.Log(str);
        // The toast uses debug level, with 4 passed as its last argument.
        Assets.modules.Toast.Toast.Log(str, Assets.modules.Toast.Toast.LogLevel.Debug, 4);
    }
    
}
