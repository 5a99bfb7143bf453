/*
 * Builds a GameState, and a 2D array of float-to-float functions, from untyped params arguments.
 */
using System;

namespace Assets.scripts.inGame.AdaptiveGameplay.GameStateFactory
{
    public interface IGameStateFactory
    {
        Func<float, float>[,] GetTargetWinConditionProgresses( params object[] args );

        GameState CreateGameState( params object[] args );
    }
}
