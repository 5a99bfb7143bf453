using Assets.Scripts.inGame;

namespace Assets.scripts.inGame.AdaptiveGameplay
{
    /// <summary>
    /// Pairs a game state with its heuristic score.
    /// </summary>
    public class StateWithValue
    {
        /// <summary>
        /// level properties
        /// </summary>
        public GameState s;
        /// <summary>
        /// h-value
        /// </summary>
        public float value;
    }
}
