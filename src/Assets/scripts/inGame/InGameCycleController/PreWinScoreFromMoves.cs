/*
 * During the pre-win phase, turns each remaining win step into bonus score and paces the steps
 * with a timing curve. StartAction launches a coroutine that first waits while the blob manager
 * reports a modal on top, then works through the steps. Each pass adds a fixed per-step score
 * through the shared cycle controller's ScoreManager and decrements its WinStepCount. The loop
 * stops when the count reaches zero or the game result leaves preWin, and then OnActionCompleted
 * is called. The per-step score is the third-smallest score target divided by the level's step
 * count.
 */
using System;
using System.Collections;
using Assets.Modules.utils.TypeUtils;
using UnityEngine;

namespace Assets.scripts.inGame.InGameCycleController
{
    public class PreWinScoreFromMoves : BasePreWinAction
    {
        [Tooltip("Кривая таймингов генерации")] public AnimationCurve _animationCurve;

        protected override bool CheckForActionAvailability()
        {
            return ingameCycleController.WinStepCount > 0
                   && ingameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.preWin;
        }

        protected override void StartAction()
        {

            StartCoroutine(BeginAddAditionalScore());
        }

        protected IEnumerator BeginAddAditionalScore()
        {
            while (_blobManager != null && _blobManager.IsModalOnTop) 
                yield return null;
            var scoreForWinStep = CalcScoreForOneWinStep();

            // Fixed before the loop because WinStepCount shrinks inside it; with 4 steps, cx
            // reaches 0.25, 0.5, 0.75 and 1.0, so the curve is sampled across (0, 1].
            var dx = 1.0f / ingameCycleController.WinStepCount;
            var cx = 0.0f;

            while (ingameCycleController.WinStepCount > 0
                   && ingameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.preWin)
            {
                ingameCycleController.ScoreManager.AddScoreForUnusedResource(scoreForWinStep);
                

                ingameCycleController.WinStepCount--;
                cx += dx;

                var delay = _animationCurve.Evaluate(cx);
                // Curve values of 0.05 s or less wait only one frame instead of starting a timer.
                if (delay > 0.05f) yield return new WaitForSeconds(delay);
                else yield return null;
            }

            OnActionCompleted();
        }

        protected int CalcScoreForOneWinStep()
        {
            var conditions = ingameCycleController.CurrentLvl.InGame.WinConditionModels.CastTo(typeof (ScoreWinConditionModel));

            // Sorting ascending puts the third-smallest TargetScore at index 2.
            conditions.Sort(delegate(object x, object y)
            {
                return ((ScoreWinConditionModel) x).TargetScore.CompareTo(((ScoreWinConditionModel) y).TargetScore);
            });

            // With fewer than three score conditions the target is 0, so every step adds 0.
            var thirdTargetScore = conditions.Count > 2 ? (conditions[2] as ScoreWinConditionModel).TargetScore : 0;
            
            // Without a steps resource first in GameResourceModels, the target is divided by one
            // million, which floors to 0 for any target below that.
            var steps = 1000000.0f;
            if (ingameCycleController.CurrentLvl.InGame.GameResourceModels.Count > 0)
            {
                var stepsModel = ingameCycleController.CurrentLvl.InGame.GameResourceModels[0] as StepsInGameResourceModel;
                if (stepsModel != null) steps = stepsModel.StepCount;
            }

            // Example: a third target of 3000 over 20 steps gives floor(150.0) = 150 per step;
            // 3010 over 20 gives floor(150.5) = 150.
            return (int)Mathf.Floor(thirdTargetScore/steps);
        }
    }
}
