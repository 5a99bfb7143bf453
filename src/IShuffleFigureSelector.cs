public interface IShuffleFigureSelector {}
