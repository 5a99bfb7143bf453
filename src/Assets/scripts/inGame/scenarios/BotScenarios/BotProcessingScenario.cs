/*
 * Bot-scene variant of ProcessingScenarion that adds no behavior of its own.
 */
using Assets.Scripts.inGame.scenarios.BotScenarios;

namespace Assets.Scripts.inGame.scenarios.BotScenarios {
    public class BotProcessingScenario : ProcessingScenarion 
    {
    }
}
