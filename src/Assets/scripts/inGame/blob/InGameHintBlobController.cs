using System.Collections.Generic;
using Assets.scripts.inGame.blob.concreteBlob;
using Assets.scripts.inGame.InGameCycleController;

namespace Assets.scripts.inGame.blob
{
    /// <summary>
    /// Shows the tutorial hints of the level's board data. A hint is shown once, when the player
    /// has made its number of moves (0 is the start of the level); hints of the same move follow
    /// one another.
    /// </summary>
    public class InGameHintBlobController : BlobController
    {
        private AbstractInGameCycleController inGameCycleController;
        private readonly List<InGameHintModel> shownHints = new List<InGameHintModel>();
        private InGameHintModel nextHint;

        public override void Register(AbstractInGameCycleController inGameCycleController)
        {
            this.inGameCycleController = inGameCycleController;
            inGameCycleController.CurrentInGameStateChangeEventHandler += OnInGameStateChange;
            inGameCycleController.FinishStepEvent += OnFinishStep;
        }

        private void OnDestroy()
        {
            if (inGameCycleController != null)
            {
                inGameCycleController.CurrentInGameStateChangeEventHandler -= OnInGameStateChange;
                inGameCycleController.FinishStepEvent -= OnFinishStep;
            }
        }

        private void OnInGameStateChange(AbstractInGameCycleController.InGameState prevState, AbstractInGameCycleController.InGameState state)
        {
            if (state == AbstractInGameCycleController.InGameState.resumed)
            {
                TryDisplay();
            }
        }

        private void OnFinishStep(AbstractInGameCycleController.UserIntervention intervention)
        {
            TryDisplay();
        }

        /// <summary>
        /// Asks the blob manager to show the next hint of the current move, while none is shown or
        /// waiting and the game goes on.
        /// </summary>
        private void TryDisplay()
        {
            if (nextHint != null || blobInstance != null || DisplayOrderEventHandler == null ||
                inGameCycleController.CurrentGameResult != AbstractInGameCycleController.GameResult.unknown)
            {
                return;
            }

            int step = inGameCycleController.CurrentStep;
            nextHint = inGameCycleController.CurrentLvl.InGame.Hints.Find(h => h.MoveNumber == step && !shownHints.Contains(h));
            if (nextHint != null)
            {
                DisplayOrderEventHandler(this);
            }
        }

        protected override Blob CreateBlob(object args)
        {
            InGameHintBlob blob = (InGameHintBlob)base.CreateBlob(nextHint);
            blob.Init(nextHint);
            shownHints.Add(nextHint);
            nextHint = null;
            return blob;
        }

        protected override void OnDestroyedEvent(Blob blob)
        {
            base.OnDestroyedEvent(blob);
            TryDisplay();
        }
    }
}
