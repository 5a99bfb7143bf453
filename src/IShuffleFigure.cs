using System.Collections.Generic;

/// <summary>
/// A matched figure on the grid: the cells it covers and the figure model it was recognised as,
/// which says which bonus block it gives.
/// </summary>
public interface IShuffleFigure
{
    List<CellPosition> cellPositions { get; }
    BaseShuffleFigureModel figureModel { get; }
}
