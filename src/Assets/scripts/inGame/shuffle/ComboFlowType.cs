/*
 * Combo flow kinds; startOnActivate is first, so it is the default value.
 */
namespace Assets.scripts.inGame.shuffle
{
    public enum ComboFlowType
    {
        startOnActivate,
        afterPrevious
    }
}
