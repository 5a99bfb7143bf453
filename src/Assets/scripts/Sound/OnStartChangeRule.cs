/*
 * Music change rule that fires once as soon as Init runs, but defers itself while the cycle
 * controller is still notInited or inited.
 */
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.gameModules;

namespace Assets.Scripts.Sound
{
    public class OnStartChangeRule : AbstractMusicChangeRule
    {
        private BaseInGameCycleController inGame;
        
        public override void Init(BaseInGameCycleController ingameCycleController)
        {
            inGame = ingameCycleController;
            TryCommence();
        }
        
        protected override void TryCommence()
        {
            if (inGame.CurrentInGameState == AbstractInGameCycleController.InGameState.notInited || inGame.CurrentInGameState == AbstractInGameCycleController.InGameState.inited)
            {
                // Polls every tenth of a second until the state moves past those two, then runs
                // the base checks once.
                LeanTween.delayedCall(0.1f, TryCommence);
                return;
            }
            base.TryCommence();
        }
    }
}
