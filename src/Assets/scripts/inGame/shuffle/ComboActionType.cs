/*
 * Combo action kinds: damage, conversion, or both together.
 */
namespace Assets.scripts.inGame.shuffle
{
    public enum ComboActionType
    {
        damage,
        conversion,
        conversionAndDamage
    }
}
