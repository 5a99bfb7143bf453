/// <summary>
/// Rules shared by the things that spread over the board (plague, ivy): the four spread
/// directions and the wall test between two neighbouring positions.
/// </summary>
public static class InGamePlagueController
{
    /// <summary>
    /// An offset on the board.
    /// </summary>
    public struct Position
    {
        public int X;
        public int Y;

        public Position(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Spreading from one position to its neighbour is walled off when either has no cell or a wall
    /// stands between them.
    /// </summary>
    public static bool IsWall(int x1, int y1, CellPosition cellPos1, int x2, int y2, CellPosition cellPos2)
    {
        if (cellPos1 == null || cellPos2 == null)
            return true;
        return !cellPos1.WillShuffle(cellPos2);
    }
}
