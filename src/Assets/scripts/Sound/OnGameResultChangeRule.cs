/*
 * Music change rule that fires when the game result moves to toResult, either from fromResult or,
 * with fromAny set, from any result. The base class's additional rules and audio settings then
 * decide what plays.
 */
using Assets.scripts.inGame.InGameCycleController;

namespace Assets.Scripts.Sound
{
    public class OnGameResultChangeRule : AbstractMusicChangeRule
    {
        public bool fromAny;
        public AbstractInGameCycleController.GameResult fromResult, toResult;

        public override void Init(BaseInGameCycleController ingameCycleController)
        {
            ingameCycleController.CurrentGameResultChangeEventHandler += OnGameResultChange;
        }

        private void OnGameResultChange(AbstractInGameCycleController.GameResult prevState,
            AbstractInGameCycleController.GameResult currentState)
        {
            if (prevState == fromResult || fromAny)
            {
                if (currentState == toResult)
                {
                    TryCommence();
                }
            }
        }
    }
}
