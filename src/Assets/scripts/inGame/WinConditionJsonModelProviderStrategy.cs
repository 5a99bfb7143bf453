namespace Assets.scripts.inGame
{
    /// <summary>
    /// The reflection reader used for every win-condition type; a type of its own, so the win
    /// conditions have a strategy of their own in InGameModelRequiredStrategyCompositor.
    /// </summary>
    public class WinConditionJsonModelProviderStrategy : ReflectionJsonModelProviderStrategy
    {
    }
}
