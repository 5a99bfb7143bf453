/// <summary>
/// Prison block that, after the base model setup, forces lifeCount to 1 and turns damage bypass on,
/// whatever values the model carried.
/// </summary>
public class PrisonBlock : Block
{
    public override void setBlockModel(Assets.scripts.inGame.BlockModel blockModel)
    {
        base.setBlockModel(blockModel);

        ApplySomePatches();
    }

    protected void ApplySomePatches()
    {
        if (lifeCount != 1)
        {
            lifeCount = 1;
        }

        if (!_damageBypass)
        {
            _damageBypass = true;
        }
    }
}
