/*
 * Asks for this blob to be displayed when the score manager reports a passed collapse window whose
 * chain count falls in an inclusive range. It does so only while the game is resumed with an
 * undecided result and a display handler is attached.
 */
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

public class ChainsOnCollapseWindowBlobController : BlobController
{
    private AbstractInGameCycleController inGameCycleController;

    public int minChains;
    public int maxChains;

    public override void Register(AbstractInGameCycleController inGameCycleController)
    {
        this.inGameCycleController = inGameCycleController;
        inGameCycleController.ScoreManager.CollapseWindowPassedChains += OnCollapseWindowPassed;
    }

    private void OnCollapseWindowPassed(int chains)
    {
        // Both bounds are inclusive: with minChains 3 and maxChains 5, counts 3, 4 and 5 display;
        // 2 and 6 do not.
        if (inGameCycleController.CurrentInGameState == AbstractInGameCycleController.InGameState.resumed && 
            inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.unknown &&
            minChains <= chains && chains <= maxChains && DisplayOrderEventHandler != null)
        {
            DisplayOrderEventHandler(this);
        }
    }
}
