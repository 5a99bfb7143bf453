/*
 * Works out which cells a shuffle figure covers. calcBlocks maps each occupied cell in a slice of
 * a cell array into a byte bitmap, shifted by an offset, and keeps the cells that land on a
 * nonzero entry; each call replaces cellPositions.
 */
using System.Collections.Generic;
namespace Assets.Scripts.inGame.shuffle.shuffleFigure.ConcreteFigure
{
    public class ConcreteShuffleFigure : IShuffleFigure
    {
        public BaseShuffleFigureModel figureModel { get; private set; }
        public List<CellPosition> cellPositions { get; private set; }

        public ConcreteShuffleFigure(ConcreteShuffleFigureModel figureModel)
        {
            this.figureModel = figureModel;
        }

        public void calcBlocks(byte[,] map, int shiftX, int shiftY, CellPosition[] srcCellPosMap, int head, int limit)
        {
            List<CellPosition> trg = new List<CellPosition>();
            for (int i = head; i < limit; i++)
            {
                CellPosition cell = srcCellPosMap[i];
                if (cell == null || cell.cell == null || cell.cell.block == null)
                    continue;

                // The map is indexed [column, row]. Example: with shift (2, 3), a cell at local
                // column 3, row 5 reads map[1, 2]; a cell that falls outside the map is dropped.
                int tmpX = cell.currentSectorLocalCol - shiftX;
                int tmpY = cell.currentSectorLocalRow - shiftY;
                if (tmpX >= 0 && tmpX < map.GetLength(0)
                    && tmpY >= 0 && tmpY < map.GetLength(1)
                    && map[tmpX, tmpY] != 0)
                {
                    trg.Add(cell);
                }
            }
            cellPositions = trg;
        }
    }
}
