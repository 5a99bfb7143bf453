/// <summary>
/// Copies shuffleLockBit from its model after the base setup; the cast throws unless the model is a
/// WallCellModel.
/// </summary>
public class WallCell : Cell
{
    public int shuffleLockBit;
    
    public override void SetCellModel(Assets.scripts.inGame.CellModel cellModel)
    {
        base.SetCellModel(cellModel);

        var wallModel = (WallCellModel)cellModel;

        shuffleLockBit = wallModel.shuffleLockBit;
    }
}
