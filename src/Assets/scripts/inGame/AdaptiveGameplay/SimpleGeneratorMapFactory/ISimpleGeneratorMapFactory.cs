/*
 * Builds a 2D SimpleGenerator array from untyped params arguments.
 */
namespace Assets.scripts.inGame.AdaptiveGameplay.SimpleGeneratorMapFactory
{
    public interface ISimpleGeneratorMapFactory
    {
        SimpleGenerator[,] CreateSimpleGeneratorMap( params object[] args );
    }
}
