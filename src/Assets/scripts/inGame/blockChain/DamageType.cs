/*
 * Values are distinct powers of two, so they can be combined bitwise into a mask.
 */
namespace Assets.scripts.inGame.blockChain
{
    public enum DamageType
    {
        Match3 = 1,
        Boost = 2,
        Elements = 4,
        Another = 8,
        Combo = 16,
        AutoComplete = 32
    }
}
