/// <summary>
/// Block that is always destroyed by a single hit, whatever life count the level data sets.
/// </summary>
public class AutoCollectingBlock : Block
{
    public override void setBlockModel(Assets.scripts.inGame.BlockModel blockModel) {
        // This must run before the base call so the base already sees one life; note that it
        // writes into the shared model passed in.
        blockModel.LifeCount = 1;
        base.setBlockModel(blockModel);
    }
}
