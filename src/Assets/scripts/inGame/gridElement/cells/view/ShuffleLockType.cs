namespace Assets.scripts.inGame.gridElement.cells.view
{
    /// <summary>
    /// The lock values a wall cell puts on its cell positions (WallCellModel.shuffleLockBit): a
    /// wall along a row bars the edge with the row above (bit 1), a wall along a column bars the
    /// edge with the next column (bit 2), as InGameGameStateFactory reads them.
    /// </summary>
    public static class ShuffleLockType
    {
        public const int NONE = 0;
        public const int FIRST_ROW_INCLUDED_AND_ABOVE_IT = 1;
        public const int FIRST_COL_INCLUDED_AND_RIGHT_FROM_IT = 2;
    }
}
