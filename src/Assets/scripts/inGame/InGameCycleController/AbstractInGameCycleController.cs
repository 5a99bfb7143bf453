/*
 * Declares what a game-mode controller must provide: state, result and intervention enums, events
 * for state, result and step changes, read access to the grid, input, score, boosts and model
 * banks, and the level lifecycle calls. As a MonoBehaviour, a concrete subclass lives on a scene
 * object. The shuffle controller in this document builds on it through BaseInGameCycleController.
 * It subscribes to the result-change event and implements CanSomethingHappen.
 */
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.InputController;
using Assets.Scripts.inGame.scoreManager;
using Assets.scripts.inGame.boosts;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Assets.scripts.inGame.InGameCycleController
{
    /**Абстрактный контроллер цикла игрового процесса.
     * В текущем состоянии является просто средой для хранения других классов.
     * Данным классом следует воспользоваться в случае создания нового типа игры,
     * к примеру в случае создания игры парной не с бесконечной сеткой.
     */
	public abstract partial class AbstractInGameCycleController : MonoBehaviour
    {
		public enum InGameState
		{
			notInited,
			inited, 
			loaded, 
			started, 
			resumed,
			paused,
			finished,
		}

		/// <summary>
		/// Names the kind of user action that ended a step. FinishStepEvent carries it and
		/// LastUserInterventionType exposes the latest one.
		/// </summary>
		public enum UserIntervention
		{
			gridModification, 
			boostUsing, 
		}

		/// <summary>
		/// The pre values sit between unknown and a final win or loss. The shuffle controller
		/// switches move hints off for good when the result becomes preWin or loss.
		/// </summary>
		public enum GameResult
		{
			unknown,
			preWin, 
			win,
			preLoss, 
			loss,
		}

	    public bool unconditionalLose;

		/// <summary>
		/// Both change events pass the previous value first and the new value second, which is how
		/// OnGameResultChange in the shuffle controller reads them.
		/// </summary>
		public abstract event Action<InGameState, InGameState> CurrentInGameStateChangeEventHandler;
		public abstract event Action<GameResult, GameResult> CurrentGameResultChangeEventHandler;
		public abstract event Action StartStep;
		public abstract event Action<UserIntervention> FinishStepEvent;

	    public abstract event Action WinStepCountChangeEventHandler;

		public abstract InGameState CurrentInGameState { get; }
		public abstract GameResult CurrentGameResult { get; }
		public abstract LvlModel CurrentLvl { get; }
		public abstract List<InGameResource> CurrentInGameResources { get; }
        public abstract List<InGameResource> CurrentEndedInGameResources { get; }
        public abstract List<WinCondition> CurrentWinConditions { get; }
        public abstract List<WinCondition> CurrentUnexecutedWinConditions { get; }
        public abstract int CurrentScore { get; }
        public abstract int WinStepCount { get; set; }
        public abstract int PreloseCount { get; }
	    public abstract bool ForcedInGameResult { get; }

		public abstract bool IsUserInterventionAwating { get; }
		public abstract UserIntervention LastUserInterventionType { get; }
		public abstract bool IsLastUserInterventionContainsCombo { get; }

		public abstract PlayerGridInputController GridInputController { get; }
		public abstract BoostSwitcher BoostController { get; }

		public abstract CellPositionDamagingControllerFactory SubCellPositionDamagingControllerFactory { get; }

		public abstract CollapseSolver CollapseSolver { get; }

	    public abstract InGameGrid Grid { get; }
		public abstract ScoreManager ScoreManager { get; }

		public abstract BlockModelBank BlockModelBank { get; }

		public abstract ModelBank CellModelBank { get; }
		public abstract ModelBank BlockGenerationRuleModelBank { get; }
		public abstract TunnelController ActualTunnelController { get; }
		public abstract float Progress { get; }
		public abstract bool IsBoss { get; }
		public abstract int CurrentStep { get; }

		public abstract void loadLvl(LvlModel lvl);
		public abstract void startGame();
		public abstract void resume();
		public abstract void pause();
		public abstract void finishGame();
		public abstract void unloadLvl();

		/// <summary>
		/// IsSomethingHappening is a method while CanSomethingHappen is a property. The shuffle
		/// controller makes the property true while matches are not yet analysed, a collapse is
		/// available or a block can still be generated.
		/// </summary>
		public abstract bool IsSomethingHappening();
		public abstract bool CanSomethingHappen { get; }
		/// <summary>
		/// The shuffle controller calls this before each swap tween with the tween duration, plus
		/// its auto-match delay when swapping forward.
		/// </summary>
		public abstract void ConfirmActivityFor(float time);
		public abstract void DisablePreWin();

		public abstract int CalcPreWinSteps();

		public abstract void WaitForNothingToHappen(Action p);
	}
}
