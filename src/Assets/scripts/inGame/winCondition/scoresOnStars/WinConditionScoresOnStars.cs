/*
 * Completes a star when the level score reaches its target score. SetWinConditionModel subscribes
 * to the score manager found in RegisterComponents and checks the current score at once, so a star
 * already reached completes straight away. Each later change reports progress and checks again
 * until the star completes, and OnDestroy unsubscribes.
 */
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.scoreManager;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

namespace Assets.Scripts.inGame.winCondition.scoresOnStars
{
    /// <summary>
    /// A star of the score bar: met once the level score reaches the star's score.
    /// </summary>
    public class WinConditionScoresOnStars : WinCondition
    {
        /// <summary>
        /// The star's mark on the score bar, placed by ScoreWinConditionContainer.
        /// </summary>
        public Transform ScoreBarStar;
        public UIToggle isCompleteToggle;

        private ScoreManager scoreManager;

        /// <summary>
        /// Casts the model, so it is only valid after SetWinConditionModel and only for a
        /// ScoreWinConditionModel.
        /// </summary>
        public int ScoresOnStar
        {
            get { return ((ScoreWinConditionModel)winConditionModel).TargetScore; }
        }

        public override int CurrentValue
        {
            get { return scoreManager != null ? scoreManager.Score : 0; }
        }

        public override int RequiredValue
        {
            get { return ScoresOnStar; }
        }

        /// <summary>
        /// Score over the star's score, e.g. 150 of 300 gives 0.5.
        /// </summary>
        public override float Progress
        {
            // Not clamped: 450 of 300 gives 1.5.
            get { return ScoresOnStar > 0 ? (float)CurrentValue / ScoresOnStar : 1f; }
        }

        public override void SetWinConditionModel(WinConditionModel winConditionModel)
        {
            base.SetWinConditionModel(winConditionModel);
            // Needs scoreManager from RegisterComponents, so that must have run first.
            scoreManager.ScoreChangedEvent += OnScoreChangedEvent;
            CheckScore(scoreManager.Score);
        }

        public override bool checkOnWin()
        {
            return isComplete;
        }

        protected override void RegisterComponents()
        {
            base.RegisterComponents();
            var inGameCycleController = (AbstractInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));
            scoreManager = inGameCycleController.ScoreManager;
        }

        protected override void onComplete()
        {
            if (isCompleteToggle != null)
            {
                isCompleteToggle.value = true;
            }
            base.onComplete();
        }

        protected override void OnDestroy()
        {
            if (scoreManager != null)
            {
                scoreManager.ScoreChangedEvent -= OnScoreChangedEvent;
            }
            base.OnDestroy();
        }

        private void OnScoreChangedEvent(int prevScore, int currentScore)
        {
            if (isComplete)
            {
                return;
            }
            // Progress is reported before the check, so listeners also see the change that
            // completes the star; later changes are ignored.
            OnProgressChanged(prevScore);
            CheckScore(currentScore);
        }

        private void CheckScore(int score)
        {
            // The isComplete test keeps onComplete to a single call even when this is reached from
            // both SetWinConditionModel and the event.
            if (!isComplete && score >= ScoresOnStar)
            {
                isComplete = true;
                onComplete();
            }
        }
    }
}
