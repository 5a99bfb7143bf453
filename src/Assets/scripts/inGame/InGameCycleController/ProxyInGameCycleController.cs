/*
 * Acts as a single cycle-controller facade that hands everything to one inner controller chosen
 * when a level loads. Every read-only property except IsBoss checks whether a delegate is selected
 * and otherwise returns a neutral default (notInited, unknown, zero, false, null or
 * gridModification). Lifecycle calls are forwarded only while a delegate exists. While a level is
 * loaded, the proxy subscribes to the delegate's five events and re-raises them as its own, so
 * listeners can attach once to the proxy. loadLvl must come before the other calls and unloadLvl
 * ends the pairing.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.InputController;
using Assets.scripts.inGame.boosts;
using Assets.Scripts.inGame.scoreManager;
using UnityEngine;

namespace Assets.scripts.inGame.InGameCycleController
{
    public class ProxyInGameCycleController : AbstractInGameCycleController
    {

        public AbstractInGameCycleController fingerLineInGameCycleController;
        public AbstractInGameCycleController shuffleInGameCycleController;
        public AbstractInGameCycleController touchInGameCycleController;

        /// <summary>
        /// The delegate for the loaded level; null before loadLvl and after unloadLvl, which is
        /// what the getters below test.
        /// </summary>
        public AbstractInGameCycleController currentInGameCycleController;

        #region Property events

        /// <summary>
        /// These events are never raised directly; the private on* handlers below re-raise the
        /// delegate's events through them.
        /// </summary>
        public override event Action<InGameState, InGameState> CurrentInGameStateChangeEventHandler;

        public override event Action<GameResult, GameResult> CurrentGameResultChangeEventHandler;

        public override event Action StartStep;
        public override event Action<UserIntervention> FinishStepEvent;
        public override event Action WinStepCountChangeEventHandler;

        #endregion

        #region Property

        public override InGameState CurrentInGameState
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.CurrentInGameState : InGameState.notInited; }
        }

        public override GameResult CurrentGameResult
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.CurrentGameResult : GameResult.unknown; }
        }

        public override LvlModel CurrentLvl
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.CurrentLvl : null; }
        }

        public override List<InGameResource> CurrentInGameResources
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.CurrentInGameResources : null; }
        }

        public override List<InGameResource> CurrentEndedInGameResources
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.CurrentEndedInGameResources : null; }
        }

        public override List<WinCondition> CurrentWinConditions
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.CurrentWinConditions : null; }
        }

        public override List<WinCondition> CurrentUnexecutedWinConditions
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.CurrentUnexecutedWinConditions : null; }
        }

        public override int CurrentScore
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.CurrentScore : 0; }
        }

        public override int WinStepCount
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.WinStepCount : 0; }
            // The setter discards the value, so the count can only be read through this proxy, not
            // changed.
            set { }
        }

        public override int PreloseCount
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.PreloseCount : 0; }
        }

        public override PlayerGridInputController GridInputController
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.GridInputController : null; }
        }

        public override bool ForcedInGameResult
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.ForcedInGameResult : false; }
        }

        public override bool IsUserInterventionAwating
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.IsUserInterventionAwating : false; }
        }

        public override UserIntervention LastUserInterventionType
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.LastUserInterventionType : UserIntervention.gridModification; }
        }

        public override bool IsLastUserInterventionContainsCombo
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.IsLastUserInterventionContainsCombo : false; }
        }

        public override BoostSwitcher BoostController
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.BoostController : null; }
        }

        public override CellPositionDamagingControllerFactory SubCellPositionDamagingControllerFactory
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.SubCellPositionDamagingControllerFactory : null; }
        }

        public override CollapseSolver CollapseSolver
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.CollapseSolver : null; }
        }

        public override InGameGrid Grid
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.Grid : null; }
        }

        public override ScoreManager ScoreManager
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.ScoreManager : null; }
        }

        public override BlockModelBank BlockModelBank
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.BlockModelBank : null; }
        }

        public override ModelBank CellModelBank
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.CellModelBank : null; }
        }

        public override ModelBank BlockGenerationRuleModelBank
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.BlockGenerationRuleModelBank : null; }
        }

        public override TunnelController ActualTunnelController
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.ActualTunnelController : null; }
        }

        public override float Progress
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.Progress : 0; }
        }

        /// <summary>
        /// Reads the delegate without the null check the other properties use, so it needs a loaded
        /// level.
        /// </summary>
        public override bool IsBoss { get { return currentInGameCycleController.IsBoss; } }

        public override int CurrentStep
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.CurrentStep : 0; }
        }

        public override bool CanSomethingHappen
        {
            get { return currentInGameCycleController != null ? currentInGameCycleController.CanSomethingHappen : false; }
        }

        #endregion

        /// <summary>
        /// Handlers are attached before the delegate's own loadLvl runs, so state, result and step
        /// events raised while loading already reach the proxy's subscribers.
        /// </summary>
        public override void loadLvl(LvlModel lvl)
        {
            currentInGameCycleController = selectCurrentInGameCycleController(lvl);
            if (currentInGameCycleController != null)
            {
                currentInGameCycleController.CurrentGameResultChangeEventHandler += onCurrentGameResultChangeEvent;
                currentInGameCycleController.CurrentInGameStateChangeEventHandler += onCurrentInGameStateChangeEvent;
                currentInGameCycleController.StartStep += onStartUserInterventionAwaitingEvent;
                currentInGameCycleController.FinishStepEvent += OnFinishStep;
                currentInGameCycleController.WinStepCountChangeEventHandler += onWinStepCountChangeEvent;
                
                // If no delegate is chosen, the level is not loaded anywhere and every getter
                // keeps returning its default.
                currentInGameCycleController.loadLvl(lvl);
            }
        }

        public override void startGame()
        {
            if (currentInGameCycleController != null)
                currentInGameCycleController.startGame();
        }

        public override void resume()
        {
            if (currentInGameCycleController != null)
                currentInGameCycleController.resume();
        }

        public override void pause()
        {
            if (currentInGameCycleController != null)
                currentInGameCycleController.pause();
        }

        public override void finishGame()
        {
            if (currentInGameCycleController != null)
                currentInGameCycleController.finishGame();
        }

        /// <summary>
        /// The delegate is unloaded before the handlers are removed, so events it raises while
        /// unloading are still forwarded. Clearing the field afterwards makes the getters fall back
        /// to their defaults and lets a later loadLvl attach to a fresh delegate without duplicate
        /// subscriptions.
        /// </summary>
        public override void unloadLvl()
        {
            if (currentInGameCycleController != null)
            {
                currentInGameCycleController.unloadLvl();
                currentInGameCycleController.CurrentGameResultChangeEventHandler -= onCurrentGameResultChangeEvent;
                currentInGameCycleController.CurrentInGameStateChangeEventHandler -= onCurrentInGameStateChangeEvent;
                currentInGameCycleController.StartStep -= onStartUserInterventionAwaitingEvent;
                currentInGameCycleController.FinishStepEvent -= OnFinishStep;
                currentInGameCycleController.WinStepCountChangeEventHandler -= onWinStepCountChangeEvent;
                currentInGameCycleController = null;
            }
        }

        public override void DisablePreWin()
        {
        }

        public override void WaitForNothingToHappen(Action p)
        {
            if (currentInGameCycleController != null)
                currentInGameCycleController.WaitForNothingToHappen(p);
        }

        /// <summary>
        /// The level argument is not consulted; the shuffle controller is returned for every level.
        /// </summary>
        private AbstractInGameCycleController selectCurrentInGameCycleController(LvlModel lvl)
        {
            return shuffleInGameCycleController;
        }

        /// <summary>
        /// Each handler below re-raises one delegate event unchanged on the proxy, skipping the
        /// call when nobody has subscribed.
        /// </summary>
        private void onCurrentInGameStateChangeEvent(InGameState prevState, InGameState currentState)
        {
            if (CurrentInGameStateChangeEventHandler != null)
            {
                CurrentInGameStateChangeEventHandler(prevState, currentState);
            }
        }

        private void onCurrentGameResultChangeEvent(GameResult prevGameResult, GameResult currentGameResult)
        {
            if (CurrentGameResultChangeEventHandler != null)
            {
                CurrentGameResultChangeEventHandler(prevGameResult, currentGameResult);
            }
        }

        private void onStartUserInterventionAwaitingEvent()
        {
            if (StartStep != null)
            {
                StartStep();
            }
        }

        private void OnFinishStep(UserIntervention userInterventionType)
        {
            if (FinishStepEvent != null)
            {
                FinishStepEvent(userInterventionType);
            }
        }

        private void onWinStepCountChangeEvent()
        {
            if (WinStepCountChangeEventHandler != null)
            {
                WinStepCountChangeEventHandler();
            }
        }

        /// <summary>
        /// These three forward without a null check, so a level must be loaded before calling them.
        /// </summary>
        public override bool IsSomethingHappening()
        {
            return currentInGameCycleController.IsSomethingHappening();
        }

        public override void ConfirmActivityFor(float time)
        {
            currentInGameCycleController.ConfirmActivityFor(time);
        }

        public override int CalcPreWinSteps()
        {
            return currentInGameCycleController.CalcPreWinSteps();
        }

    }
}
