public interface IShuffleFigure {}
