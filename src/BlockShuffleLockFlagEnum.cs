using System;

/// <summary>
/// The side bits of a cell position's shuffleLockBit (CellPosition.WillShuffle): a set bit bars
/// swaps and falls across that side. Locked is the value the arising blocks treat as a locked
/// cell (as ArisingBlockGeneratorCell.IsBlockExistAndNoLock does).
/// </summary>
[Flags]
public enum BlockShuffleLockFlagEnum
{
    None = 0,
    Top = 1,
    Right = 2,
    Bottom = 4,
    Left = 8,
    Locked = Bottom,
}
