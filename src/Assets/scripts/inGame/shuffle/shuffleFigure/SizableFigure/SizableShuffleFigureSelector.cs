namespace Assets.Scripts.inGame.shuffle.shuffleFigure.SizableFigure
{
    public class SizableShuffleFigureSelector : IShuffleFigureSelector {}
}
