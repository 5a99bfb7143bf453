/// <summary>
/// Recognises a figure among the cells celPosCC[head..limit) of a connected group of blocks that
/// link; null when they form none.
/// </summary>
public interface IShuffleFigureSelector
{
    IShuffleFigure findShuffleFigure(CellPosition[] celPosCC, int head, int limit);
}
