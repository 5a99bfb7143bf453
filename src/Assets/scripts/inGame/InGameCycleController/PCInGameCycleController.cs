namespace Assets.scripts.inGame.InGameCycleController
{
    /// <summary>
    /// The swap-mode cycle controller of the game's level scene; it is found by this type.
    /// </summary>
    public class PCInGameCycleController : ShuffleInGameCycleController
    {
    }
}
