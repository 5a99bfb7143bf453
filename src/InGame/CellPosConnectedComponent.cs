/*
 * Fixed-size buffer of cell positions, sized for the whole grid, where length gives how many
 * entries are in use.
 */
namespace InGame
{
    public struct CellPosConnectedComponent
    {
        public CellPosition[] cellPositions;
        public int length;

        public CellPosConnectedComponent(int gridWidth, int gridHeight)
        {
            cellPositions = new CellPosition[gridWidth * gridHeight];
            length = 0;
        }
    }
}
