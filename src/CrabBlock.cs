/*
 * Movable block whose minimum and maximum speed each drop by one on every hit before the base
 * damage handling runs. The base is always told not to make a carpet.
 */
using Assets.Scripts.JewelBay.inGame.gridElement.blocks;
using Assets.scripts.inGame;

public class CrabBlock : IterationMovableBlock
{
    public override void setBlockModel(BlockModel blockModel)
    {
        base.setBlockModel(blockModel);
    }

    protected override void onDamage(bool makeCarpet = false)
    {
        // After two hits, a crab with speed 2 to 3 rolls from 0 to 1.
        MinimumSpeed--;
        MaximumSpeed--;
        base.onDamage(false);
    }
}
