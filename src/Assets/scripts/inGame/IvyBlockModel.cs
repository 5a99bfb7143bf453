/*
 * Block model with no members beyond those of BlockModel; the block strategy map registers it by
 * its exact type.
 */
namespace Assets.scripts.inGame
{
    public class IvyBlockModel : BlockModel
    {
    }
}
