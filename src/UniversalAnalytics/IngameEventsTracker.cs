/*
 * Turns one level's in-game activity into analytics notifications sent through the shared game
 * event manager. The constructor looks up the scene's cycle controller and the event manager, then
 * subscribes to result changes, finished steps and time-freeze boost completions. Required win
 * conditions are subscribed later through AddWinCondition. Progress across those conditions is
 * summed into one ratio and reported as Start, Complete and Fail progression events at 25% steps.
 * The public Send methods forward popup and boost moments as design events, and CleanUpUnmanaged
 * removes the subscriptions made here.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;
using UnityUtils.GameEventModule;

namespace UniversalAnalytics
{
    public class IngameEventsTracker: BaseDisposable
    {
        /// <summary>
        /// Every progression event (Start, Complete and Fail) is registered and sent under this one
        /// name; the stage and status travel in the arguments.
        /// </summary>
        public const string PROGRESSION_EVENT_NAME = "LevelProgress";
        
        protected LvlModel _currentLvl;

        /// <summary>
        /// Ascending milestone template. The order matters because reporting stops at the first
        /// match, and labels are derived from these values, e.g. .25f becomes "Progress25".
        /// </summary>
        protected readonly float[] WIN_CONDITION_PROGRESS_MILESTONES = {.25f, .50f, .75f, 1f};
        /// <summary>
        /// Per-tracker working copy of the template. A slot is set to positive infinity once
        /// reported, so the &gt;= test never matches it again.
        /// </summary>
        protected float[] _winConditionProgressMilestones;

        protected GameEventManager _eventManager;
        /// <summary>
        /// Holds only conditions marked Required; their summed values drive every progress ratio.
        /// </summary>
        protected List<WinCondition> _winConditions;
        
        protected ShuffleInGameCycleController _ingameCycleController;

        protected string _episodeLvlString;
        /// <summary>
        /// Built once from the level read in the constructor and then cached, giving "&lt;episode
        /// name&gt;_&lt;level name&gt;" as the outcome of most design events.
        /// </summary>
        protected string EpisodeLvlString
        {
            get
            {
                if (_episodeLvlString == null)
                {
                    _episodeLvlString = $"{_currentLvl.Episode.Name}_{_currentLvl.Name}";
                }

                return _episodeLvlString;
            }
        }

        /// <summary>
        /// Counts finished user steps. It is incremented before sending, so the first step is
        /// reported as "1".
        /// </summary>
        protected int userStep = 0;

        /// <summary>
        /// CommonInit must run first, because TimeBuyingInit reads the boost list from the cycle
        /// controller that CommonInit fetches.
        /// </summary>
        public IngameEventsTracker()
        {
            CommonInit();
            WinConditionInit();
            TimeBuyingInit();
        }

        public void AddWinConditions(List<WinCondition> winConditions)
        {
            // A null list adds nothing and leaves _winConditions unset.
            if (winConditions == null) return;

            for (int i = 0; i < winConditions.Count; i++)
            {
                AddWinCondition(winConditions[i]);
            }
        }


        public void AddWinCondition(WinCondition winCondition)
        {
            // The list is created on the first call, even when that condition is then skipped as
            // not required.
            if (_winConditions == null)
            {
                _winConditions = new List<WinCondition>();
            }

            // Non-required conditions neither count toward progress nor get a handler.
            if (winCondition.winConditionModel.Required == false) return;

            _winConditions.Add(winCondition);
            winCondition.ProgressChanged += OnWinConditionProgressChanged;
        }

        public void SendStartEvent()
        {
            TrackLvlStart();
        }

        public void SendLevelTargetsEvent()
        {
            TrackLvlTargets();
        }

        public void SendWinPopupEvent()
        {
            TrackWinPopup();
        }

        public void SendAlmostOutOfMovesEvent(int almostAmount)
        {
            TrackAlmostOutOfMoves(almostAmount);
        }

        public void SendLosePopupEvent()
        {
            TrackLosePopup();
        }

        public void SendCannonShowEvent()
        {
            TrackCannonShow();
        }

        public void SendCannonUsageEvent()
        {
            TrackCannonUsage();
        }

        public void SendPrelosePopupEvent()
        {
            TrackPreLosePopup();
        }

        public void SendWheelSpinEvent(string spinMethod)
        {
            TrackWheelSpin(spinMethod);
        }


        protected void CommonInit()
        {
            // The cycle controller comes from the scene and the event manager from the global
            // provider. _currentLvl is taken once here, so EpisodeLvlString and every progression
            // label refer to the level that was current at construction.
            _ingameCycleController = (ShuffleInGameCycleController) SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
            _eventManager = (GameEventManager) ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            _currentLvl = _ingameCycleController.CurrentLvl;
            _ingameCycleController.CurrentGameResultChangeEventHandler += OnGameResultChange;
            _ingameCycleController.FinishStepEvent += OnFinishStep;
        }

        protected void WinConditionInit()
        {
            // The values are copied element by element rather than referenced, so marking
            // milestones as reported never changes the template that TrackLvlFail reads labels
            // from.
            _winConditionProgressMilestones = new float[WIN_CONDITION_PROGRESS_MILESTONES.Length];
            
            for (int i = 0; i < _winConditionProgressMilestones.Length; i++)
            {
                _winConditionProgressMilestones[i] = WIN_CONDITION_PROGRESS_MILESTONES[i];
            }
        }

        protected void TimeBuyingInit()
        {
            for (int i = 0; i < _ingameCycleController.BoostController.boosts.Count; i++)
            {
                // Only time-freeze boosts are hooked; their completion is reported as a
                // bought-time event.
                if (_ingameCycleController.BoostController.boosts[i] is BoostTimeFreez)
                {
                    _ingameCycleController.BoostController.boosts[i].actionCompleteEvent += OnTimeRestore;
                }
            }
        }

        protected void OnGameResultChange(AbstractInGameCycleController.GameResult prevResult, AbstractInGameCycleController.GameResult currentResult)
        {
            // Only the preWin to win transition counts as completion, and the handler unsubscribes
            // itself before reporting, so it is reported once. Any change into loss is reported,
            // because that branch keeps the subscription.
            if (prevResult == AbstractInGameCycleController.GameResult.preWin && 
                currentResult == AbstractInGameCycleController.GameResult.win)
            {
                _ingameCycleController.CurrentGameResultChangeEventHandler -= OnGameResultChange;
                TrackLvlCompletion();
            }
            else if (currentResult == AbstractInGameCycleController.GameResult.loss)
            {
                TrackLvlFail();
            }
        }

        protected void OnWinConditionProgressChanged(WinCondition wc, int prevValue)
        {
            int totalReqVal = 0;
            int totalCurVal = 0;

            // Example: two required conditions needing 10 each, with 6 and 4 done, give 10/20 =
            // 0.5.
            float progressF = GetWinConditionValues(out totalReqVal, out totalCurVal);

            // A zero required total means there are no usable conditions, so nothing is reported.
            if (totalReqVal == 0)
            {
                Debug.LogError("whoops, totalRequiredValue == 0, check winConditions");
                return;
            }

            // The scan runs in ascending order and breaks at the first match, so at most one
            // milestone is reported per change. If progress jumps from 0.1 to 0.8 with no
            // milestone reported yet, this change reports only 25%; 50% and 75% follow on later
            // changes while progress stays at or above them.
            for (int i = 0; i < _winConditionProgressMilestones.Length; i++)
            {
                if (progressF >= _winConditionProgressMilestones[i])
                {
                    // This must run before the slot is overwritten on the next line, because
                    // TrackWinConditionMilestone reads its label from this same slot.
                    TrackWinConditionMilestone(i);
                    _winConditionProgressMilestones[i] = float.PositiveInfinity;
                    break;
                }
            }
        }

        protected void OnTimeRestore(Boost boost)
        {
            TrackTimeBuying();
        }

        protected void OnFinishStep(AbstractInGameCycleController.UserIntervention intervention)
        {
            TrackUserStep();
        }
        
        protected void TrackUserStep()
        {
            userStep++;
            
            GameEventsArgs args = new GameEventsArgs(null);
            args.SetArg(StartScenarioEvents.UserStep.Args.userStep, userStep.ToString());
            // The event is registered by name on each call and then notified with the step count
            // as a string.
            _eventManager.Notify(_eventManager.RegisterGameEvent(StartScenarioEvents.UserStep.name), args);
        }


        protected void TrackLosePopup()
        {
            TrackDesignEvent("INITME", "Progression", "LosePopup", EpisodeLvlString);
        }

        protected void TrackCannonShow()
        {
            TrackDesignEvent("INITME", "Progression", "CannonShow", EpisodeLvlString);
        }
        
        protected void TrackCannonUsage()
        {
            TrackDesignEvent("INITME", "Progression", "CannonUsage", EpisodeLvlString);
        }

        protected void TrackAlmostOutOfMoves(int almostAmount)
        {
            // The subcategory carries the count, e.g. 3 gives "3MovesLeft".
            TrackDesignEvent("INITME", "Progression", $"{almostAmount}MovesLeft", EpisodeLvlString);
        }

        protected void TrackLvlTargets()
        {
            TrackDesignEvent("INITME", "Progression", "LevelTargetsPopup", EpisodeLvlString);
        }

        protected void TrackWinPopup()
        {
            TrackDesignEvent("INITME", "Progression", "WinPopup", EpisodeLvlString);
        }

        protected void TrackPreLosePopup()
        {
            TrackDesignEvent("INITME", "Progression", "Prelose", EpisodeLvlString);
        }

        protected void TrackWheelSpin(string spinMethod)
        {
            // Unlike the other design events, the outcome here is the spin method passed in, not
            // the episode and level string.
            TrackDesignEvent("INITME", "Prelose", "FortuneDrum", spinMethod);
        }

        protected void TrackTimeBuying()
        {
            TrackDesignEvent("INITME", "Prelose", "TimeBought", EpisodeLvlString);
        }

        protected void TrackLvlStart()
        {
            // Labels the Start from slot 0 of the working copy, so the label is a percentage
            // ("Progress25") only while the 25% milestone is still unreported.
            string progStat = $"Progress{Mathf.RoundToInt(_winConditionProgressMilestones[0] * 100)}";

            GameEventsArgs args = new GameEventsArgs(null);
            args.SetArg( "Type", "ProgressionEvent");
            args.SetArg( "ProgressionStatus", "Start");
            // These interpolations produce the keys "progression01", "progression02" and
            // "progression03", which carry the episode name, the level title and the stage label.
            args.SetArg( $"progression0{1}", _currentLvl.Episode.Name);
            args.SetArg( $"progression0{2}", _currentLvl.Title);
            args.SetArg( $"progression0{3}", progStat);
            
            _eventManager.Notify(_eventManager.RegisterGameEvent(PROGRESSION_EVENT_NAME), args);
        }

        protected void TrackFinalStart()
        {
            TrackDesignEvent("INITME", "Progression", "Final", EpisodeLvlString);
        }

        protected void TrackLvlCompletion()
        {
        }

        protected void TrackLvlFail()
        {
            int totalReqVal = 0;
            int totalCurVal = 0;

            // Unlike the milestone handler, a zero required total here only logs an error; the
            // Fail event is still sent, with progress 0.
            float progressF = GetWinConditionValues(out totalReqVal, out totalCurVal);

            if (totalReqVal == 0)
            {
                Debug.LogError("whoops, totalRequiredValue == 0, check winConditions");
            }

            // With no unreported milestone reached, the label is the first unreported one: the
            // stage that the last Start event began.
            int milestoneInd = 0;
            // Skips reported slots but stops at the last index, so the index stays in range even
            // when every slot holds infinity.
            while (milestoneInd < _winConditionProgressMilestones.Length - 1 && float.IsPositiveInfinity(_winConditionProgressMilestones[milestoneInd]))
            {
                milestoneInd++;
            }
            
            for (int i = 0; i < _winConditionProgressMilestones.Length; i++)
            {
                // Reported milestones hold positive infinity, so only unreported ones can match.
                // Without a later break the last matching index wins, which is the highest
                // unreported milestone already reached; if none match, the first unreported one
                // is kept.
                if (progressF >= _winConditionProgressMilestones[i])
                {
                    milestoneInd = i;
                }
            }
            
            
            // The label is read from the shared template, so it stays a percentage even if every
            // milestone was already reported and every slot holds infinity.
            string progStat = $"Progress{Mathf.RoundToInt(WIN_CONDITION_PROGRESS_MILESTONES[milestoneInd] * 100)}";
            // Example: 7 of 20 done after the 25% milestone was reported gives 0.35. The scans
            // above settle on index 1, so the label is "Progress50" and the Score is 35.
            GameEventsArgs args = new GameEventsArgs(null);
            args.SetArg( "Type", "ProgressionEvent");
            args.SetArg( "ProgressionStatus", "Fail");
            args.SetArg( $"progression0{1}", _currentLvl.Episode.Name);
            args.SetArg( $"progression0{2}", _currentLvl.Title);
            args.SetArg( $"progression0{3}", progStat);
            args.SetArg( "Score", Mathf.RoundToInt(progressF*100));   //  кол-во очков в процентах
            
            _eventManager.Notify(_eventManager.RegisterGameEvent(PROGRESSION_EVENT_NAME), args);
        }

        protected void TrackWinConditionMilestone(int milestoneInd)
        {
            
            // The caller marks the slot only after this call, so this still reads the finite
            // milestone value, e.g. index 2 gives "Progress75".
            string progStat = $"Progress{Mathf.RoundToInt(_winConditionProgressMilestones[milestoneInd] * 100)}";
            
            GameEventsArgs args = new GameEventsArgs(null);
            args.SetArg( "Type", "ProgressionEvent");
            args.SetArg( "ProgressionStatus", "Complete");
            args.SetArg( $"progression0{1}", _currentLvl.Episode.Name);
            args.SetArg( $"progression0{2}", _currentLvl.Title);
            args.SetArg( $"progression0{3}", progStat);
            _eventManager.Notify(_eventManager.RegisterGameEvent(PROGRESSION_EVENT_NAME), args);

            // Reaching the last milestone (100%) sends the Final design event instead of a Start
            // for a next stage.
            if (milestoneInd == _winConditionProgressMilestones.Length - 1)
            {
                TrackFinalStart();
            }else
            {
                // Milestones are reported in ascending order, so the next slot is still unreported
                // and finite here. For example, completing 50% is followed by a Start labelled
                // "Progress75".
                string nextProgStat = $"Progress{Mathf.RoundToInt(_winConditionProgressMilestones[milestoneInd + 1] * 100)}";
                GameEventsArgs updateLevelWin = new GameEventsArgs(null);
                updateLevelWin.SetArg( "Type", "ProgressionEvent");
                updateLevelWin.SetArg( "ProgressionStatus", "Start");
                updateLevelWin.SetArg( $"progression0{1}", _currentLvl.Episode.Name);
                updateLevelWin.SetArg( $"progression0{2}", _currentLvl.Title);
                updateLevelWin.SetArg( $"progression0{3}", nextProgStat );
                _eventManager.Notify(_eventManager.RegisterGameEvent(PROGRESSION_EVENT_NAME), updateLevelWin);
            }
            
        }


        /// <summary>
        /// returns 0 to 1 value, where 0 - nothing and 1 is current LVl is completed
        /// 
        /// total WinCondition values is also written to &totalRequiredValue and &totalCurrentValue parameters
        /// </summary>
        /// <param name="totalRequiredValue"></param>
        /// <param name="totalCurrentValue"></param>
        /// <returns></returns>
        protected float GetWinConditionValues(out int totalRequiredValue, out int totalCurrentValue)
        {
            // Sums integer totals across the required conditions and divides once as float, e.g.
            // 15 of 20 gives 0.75. An empty list or a zero required total returns 0.
            totalCurrentValue = 0;
            totalRequiredValue = 0;

            for (int i = 0; i < _winConditions.Count; i++)
            {
                totalRequiredValue += _winConditions[i].RequiredValue;
                totalCurrentValue += _winConditions[i].CurrentValue;
            }

            if (totalRequiredValue == 0)
            {
                return 0;
            }

            return (float) totalCurrentValue / (float) totalRequiredValue;
        }

        protected void TrackDesignEvent(string eventName, string category, string subCategory, string outcome)
        {
            // The event is registered under the given name before each notify, and the category,
            // subcategory and outcome are passed together as one DesignEventArgs.
            DesignEventArgs args = new DesignEventArgs(category, subCategory, outcome);
            _eventManager.Notify(_eventManager.RegisterGameEvent(eventName), args);
        }

        protected override void CleanUpUnmanaged()
        {
            // Detaches the handlers attached in AddWinCondition, TimeBuyingInit and CommonInit, so
            // the tracker stops receiving callbacks from the conditions, boosts and cycle
            // controller.
            for (int i = 0; i < _winConditions.Count; i++)
            {
                _winConditions[i].ProgressChanged -= OnWinConditionProgressChanged;
            }
            
            for (int i = 0; i < _ingameCycleController.BoostController.boosts.Count; i++)
            {
                if (_ingameCycleController.BoostController.boosts[i] is BoostTimeFreez)
                {
                    _ingameCycleController.BoostController.boosts[i].actionCompleteEvent -= OnTimeRestore;
                }
            }
            
            _ingameCycleController.CurrentGameResultChangeEventHandler -= OnGameResultChange;
            _ingameCycleController.FinishStepEvent -= OnFinishStep;
        }
    }
}
