/*
 * Music change rule that fires when the in-game state moves to toState, either from fromState or,
 * with fromAny set, from any state. The base class's additional rules and audio settings then
 * decide what plays.
 */
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.gameModules;

namespace Assets.Scripts.Sound
{
    public class OnGameStateChangeRule : AbstractMusicChangeRule
    {
        public bool fromAny;
        public AbstractInGameCycleController.InGameState fromState, toState;

        public override void Init(BaseInGameCycleController ingameCycleController)
        {
            ingameCycleController.CurrentInGameStateChangeEventHandler += OnGameStateChange;
        }

        void OnGameStateChange(AbstractInGameCycleController.InGameState prevState,
            AbstractInGameCycleController.InGameState currentState)
        {
            if (prevState == fromState || fromAny)
            {
                if (currentState == toState)
                {
                    TryCommence();
                }
            }
        }
    }
}
