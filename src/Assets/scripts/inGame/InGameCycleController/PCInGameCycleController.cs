using System.Collections;

namespace Assets.scripts.inGame.InGameCycleController
{
    /// <summary>
    /// The swap-mode cycle controller of the game's level scene; it is found by this type.
    /// </summary>
    public class PCInGameCycleController : ShuffleInGameCycleController
    {
        private bool settlingAfterLastMove;

        /// <summary>
        /// While a move is awaited, the base settles the board between moves (grid processing
        /// ends in a collapse). After the last move no move is awaited any more, so the holes the
        /// last match left would stay, and the loss check, which waits for a calm board that can
        /// change no more, would wait for ever. Here the board is settled until it is calm.
        /// </summary>
        protected override void onInGameResourceHasRanOutEvent(object sender, InGameResource.InGameResourcesEventArgs eArgs)
        {
            base.onInGameResourceHasRanOutEvent(sender, eArgs);
            if (!settlingAfterLastMove)
            {
                StartCoroutine(SettleAfterLastMove());
            }
        }

        private IEnumerator SettleAfterLastMove()
        {
            settlingAfterLastMove = true;
            while (CurrentGameResult == GameResult.unknown && !IsUserInterventionAwating)
            {
                if (!IsSomethingHappening() && Grid != null && Grid.isAllCellPositionsUnlocked
                    && CollapseSolver != null && CollapseSolver.CheckCollapseAvailability())
                {
                    CollapseSolver.SolveCollapse();
                }
                yield return null;
            }
            settlingAfterLastMove = false;
        }
    }
}
