/*
 * Runs the level start as a chain of steps in which each step passes control on by calling
 * OnActionCompleted. Some steps finish at once. Others finish later from a coroutine that polls
 * the cycle controller's state, from a background or layer event, or from a popup's close
 * callback. Awake must run before the queue starts, because the steps rely on the passer and the
 * event manager it fetches. The cycle controller is looked up again on every use. The
 * layersToAppear counter is the only state shared between a step and its callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using SceneLoader;
using UnityEngine;
using UnityUtils.GameEventModule;

namespace Assets.scripts.inGame
{
    /// <summary>
    /// Starts the level the passer targets, as a queue of steps run one at a time: the loader is
    /// held while the background is set and the level loads into the cycle controller, the in-game
    /// layers appear, the start is reported, the targets are shown, the camera flies over the
    /// sectors, the game starts and resumes. Each step calls OnActionCompleted when done.
    /// </summary>
    public class StartScenario : ScenarioQueue.MonoBehaviourScenarioQueue
    {
        [Header("Start steps")]
        [SerializeField] protected string targetsPopupResource;
        [SerializeField] protected string gravityHintPopupResource;
        /// <summary>
        /// Used both as the length of each camera move and as the wait after it. With N sectors the
        /// flight takes N + 1 moves, so 3 sectors at 1 second take 4 seconds.
        /// </summary>
        [SerializeField] protected float flyThroughSectorDuration = 1f;
        [SerializeField] protected AnimationCurve flyThroughSectorCurve = AnimationCurve.Linear(0, 0, 1, 1);

        protected LobbyToInGamePasser passer;
        protected GameEventManager eventManager;

        /// <summary>
        /// Counts the layers with an animator that have not yet raised ObjectAppeared. ShowInGame
        /// completes when this reaches zero.
        /// </summary>
        private int layersToAppear;

        /// <summary>
        /// Set once the player has made the first move of the level.
        /// </summary>
        public bool PlayerActuallyStartPlaying { get; private set; }

        protected BaseInGameCycleController InGameCycleController
        {
            // Resolved through SceneComponentProvider on every access rather than cached, so each
            // call hands back whatever component the provider holds at that moment.
            get { return (BaseInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)); }
        }

        protected virtual void Awake()
        {
            passer = LobbyToInGamePasser.getInstance();
            eventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
        }

        protected virtual void Start()
        {
            // Awake has already run by the time Start is called, so passer and eventManager are
            // set before the first step.
            this.StartScenario();
        }

        /// <summary>
        /// The order matters. StopHoldingLoader comes after LoadInGame so the loader covers the
        /// load. SendTargetsEvent waits for the targets popup to close.
        /// StartLookingIfPlayerStartPlaying comes before ResumeInGame so the first finished step
        /// after resuming is caught.
        /// </summary>
        protected override Queue<Action> MakeQueue()
        {
            Queue<Action> queue = new Queue<Action>();
            queue.Enqueue(HoldLoader);
            queue.Enqueue(SetBg);
            queue.Enqueue(LoadInGame);
            queue.Enqueue(StopHoldingLoader);
            queue.Enqueue(ShowInGame);
            queue.Enqueue(SendStartLevelEvent);
            queue.Enqueue(ShowTargets);
            queue.Enqueue(SendTargetsEvent);
            queue.Enqueue(FlyThroughSectors);
            queue.Enqueue(StartInGame);
            queue.Enqueue(ShowGravityHint);
            queue.Enqueue(StartLookingIfPlayerStartPlaying);
            queue.Enqueue(ResumeInGame);
            return queue;
        }

        /// <summary>
        /// LoadInGame calls this with passer.Targetlvl. An override changes how the level reaches
        /// the cycle controller.
        /// </summary>
        public virtual void loadLvl(LvlModel lvl)
        {
            InGameCycleController.loadLvl(lvl);
        }

        #region steps

        /// <summary>
        /// The loading screen stays up while the level is being built.
        /// </summary>
        protected void HoldLoader()
        {
            SceneLoaderManager sceneLoaderManager = (SceneLoaderManager)ComponentProvider.GetProviderComponent(typeof(SceneLoaderManager));
            // Only a loader that is currently loading is held. Without one, the step just passes
            // on.
            if (sceneLoaderManager != null && sceneLoaderManager.IsLoading)
            {
                sceneLoaderManager.HoldLoader();
            }
            OnActionCompleted();
        }

        protected void StopHoldingLoader()
        {
            SceneLoaderManager sceneLoaderManager = (SceneLoaderManager)ComponentProvider.GetProviderComponent(typeof(SceneLoaderManager));
            // Releases only a loader that is still loading, mirroring HoldLoader.
            if (sceneLoaderManager != null && sceneLoaderManager.IsLoading)
            {
                sceneLoaderManager.StopHoldingLoader();
            }
            OnActionCompleted();
        }

        /// <summary>
        /// Completes once the background reports it is set.
        /// </summary>
        protected void SetBg()
        {
            AbstractInGameBg bg = FindObjectOfType<AbstractInGameBg>();
            if (bg == null)
            {
                OnActionCompleted();
                return;
            }
            // The handler is attached before update() is called, so a background that reports
            // within update() is still heard.
            bg.bgSettedEventHandler += OnBgSetted;
            bg.update();
        }

        private void OnBgSetted(AbstractInGameBg bg)
        {
            // Detaching here stops a later background-set event from completing a step that is not
            // SetBg.
            bg.bgSettedEventHandler -= OnBgSetted;
            OnActionCompleted();
        }

        protected void LoadInGame()
        {
            // The level is recorded as the last run before it loads.
            passer.LastRunnedLvl = passer.Targetlvl;
            loadLvl(passer.Targetlvl);
            // The step completes only once the cycle controller reaches the loaded state.
            StartCoroutine(WaitForInGameState(AbstractInGameCycleController.InGameState.loaded));
        }

        /// <summary>
        /// Shows the in-game layers; the level's win conditions and resources hear when the grid
        /// layer has appeared.
        /// </summary>
        protected void ShowInGame()
        {
            InGameLayerCompositionComponent[] layers = FindObjectsOfType<InGameLayerCompositionComponent>();
            layersToAppear = 0;
            foreach (InGameLayerCompositionComponent layer in layers)
            {
                // Layers with no animator are neither shown nor counted, and the win conditions
                // and resources are not attached to them.
                if (layer.anim == null)
                {
                    continue;
                }
                foreach (WinCondition winCondition in InGameCycleController.CurrentWinConditions)
                {
                    layer.ObjectAppeared += winCondition.OnGridAppeared;
                }
                foreach (InGameResource resource in InGameCycleController.CurrentInGameResources)
                {
                    layer.ObjectAppeared += resource.OnGridAppeared;
                }
                layer.ObjectAppeared += OnLayerAppeared;
                layersToAppear++;
            }
            // With no animated layer, no ObjectAppeared would ever come, so the step completes
            // here.
            if (layersToAppear == 0)
            {
                OnActionCompleted();
                return;
            }
            // All layers are counted and subscribed before any is shown. If two layers were
            // handled in one pass and the first appeared within Show(), the count would go from 1
            // to 0 and complete the step before the second layer was counted.
            foreach (InGameLayerCompositionComponent layer in layers)
            {
                if (layer.anim != null)
                {
                    layer.Show();
                }
            }
        }

        private void OnLayerAppeared(InGameLayerCompositionComponent layer)
        {
            // Only this handler is detached. The win-condition and resource handlers stay attached
            // to the layer.
            layer.ObjectAppeared -= OnLayerAppeared;
            layersToAppear--;
            if (layersToAppear == 0)
            {
                OnActionCompleted();
            }
        }

        protected void SendStartLevelEvent()
        {
            LvlModel lvl = InGameCycleController.CurrentLvl;
            GameEventsArgs args = new GameEventsArgs(null);
            args.SetArg(StartScenarioEvents.StartLvl.Args.lvlTitle, lvl.Title);
            if (lvl.Episode != null)
            {
                args.SetArg(StartScenarioEvents.StartLvl.Args.episodeTitle, lvl.Episode.Name);
            }
            args.SetArg(StartScenarioEvents.StartLvl.Args.difficulty, lvl.InGame.DifficultLevel);
            // The karma argument is set only when StartingKarma is a number, not NaN.
            if (!float.IsNaN(passer.StartingKarma))
            {
                args.SetArg(StartScenarioEvents.StartLvl.Args.karma, passer.StartingKarma);
            }
            eventManager.Notify(eventManager.RegisterGameEvent(StartScenarioEvents.StartLvl.name), args);
            OnActionCompleted();
        }

        /// <summary>
        /// The targets popup stays until the player closes it.
        /// </summary>
        protected void ShowTargets()
        {
            if (string.IsNullOrEmpty(targetsPopupResource))
            {
                OnActionCompleted();
                return;
            }
            // Completes on the popup's close, not its open. An empty resource name skips the
            // popup.
            PopupManager.Instance.OpenPopup(targetsPopupResource, null, popup => OnActionCompleted());
        }

        /// <summary>
        /// Reports each required target of the level with its amount.
        /// </summary>
        protected void SendTargetsEvent()
        {
            GameEventsArgs args = new GameEventsArgs(null);
            foreach (WinCondition winCondition in InGameCycleController.CurrentWinConditions)
            {
                // Only required win conditions are reported, each keyed by its model type with its
                // required value.
                if (winCondition.winConditionModel.Required)
                {
                    args.SetArg(winCondition.winConditionModel.Type, winCondition.RequiredValue);
                }
            }
            eventManager.Notify(eventManager.RegisterGameEvent("StartScenario.targets"), args, false);
            OnActionCompleted();
        }

        /// <summary>
        /// On a board of several sectors the camera shows each sector in turn, then comes back to the
        /// current one.
        /// </summary>
        protected void FlyThroughSectors()
        {
            StartCoroutine(FlyThroughSectorsCoroutine());
        }

        private IEnumerator FlyThroughSectorsCoroutine()
        {
            var grid = InGameCycleController.Grid;
            var gridCameraController = grid.GridCameraController;
            // With no camera controller, or with one sector or none, there is no flight and the
            // step completes at once.
            if (gridCameraController != null && grid.sectors != null && grid.sectors.Length > 1)
            {
                // Sectors are visited from the last to the first, then the camera returns to the
                // current one. With 3 sectors the order is 2, 1, 0, then current.
                for (int i = grid.sectors.Length - 1; i >= 0; i--)
                {
                    gridCameraController.ChangeViewPortSmooth(grid.sectors[i].sectorRect, flyThroughSectorDuration, flyThroughSectorCurve);
                    // The wait matches the move's duration, so each move has played out before the
                    // next one starts.
                    yield return new WaitForSeconds(flyThroughSectorDuration);
                }
                gridCameraController.ChangeViewPortSmooth(grid.currentSector.sectorRect, flyThroughSectorDuration, flyThroughSectorCurve);
                yield return new WaitForSeconds(flyThroughSectorDuration);
            }
            OnActionCompleted();
        }

        protected void StartInGame()
        {
            InGameCycleController.startGame();
            // startGame is called first, then the state is polled until it reads started.
            StartCoroutine(WaitForInGameState(AbstractInGameCycleController.InGameState.started));
        }

        /// <summary>
        /// A board where some blocks fall other than down gets the gravity hint.
        /// </summary>
        protected void ShowGravityHint()
        {
            bool isGravityChanged = false;
            // The scan stops at the first cell position whose gravity is not Down.
            foreach (CellPositionModel cellPositionModel in InGameCycleController.CurrentLvl.InGame.CellPositionModels)
            {
                if (cellPositionModel.GravityDir != (int)CellPosition.GravityDir.Down)
                {
                    isGravityChanged = true;
                    break;
                }
            }
            // The hint appears only on a board with changed gravity and only if a popup resource
            // is set.
            if (!isGravityChanged || string.IsNullOrEmpty(gravityHintPopupResource))
            {
                OnActionCompleted();
                return;
            }
            PopupManager.Instance.OpenPopup(gravityHintPopupResource, null, popup => OnActionCompleted());
        }

        protected void StartLookingIfPlayerStartPlaying()
        {
            PlayerActuallyStartPlaying = false;
            InGameCycleController.FinishStepEvent += OnFirstFinishStep;
            // Completes at once. The flag is set later by OnFirstFinishStep without holding back
            // the queue.
            OnActionCompleted();
        }

        protected void ResumeInGame()
        {
            InGameCycleController.resume();
            OnActionCompleted();
        }

        #endregion

        private void OnFirstFinishStep(AbstractInGameCycleController.UserIntervention userIntervention)
        {
            // Detaches on the first finished step, so the flag turns true once per start. The
            // intervention argument is not looked at.
            InGameCycleController.FinishStepEvent -= OnFirstFinishStep;
            PlayerActuallyStartPlaying = true;
        }

        private IEnumerator WaitForInGameState(AbstractInGameCycleController.InGameState state)
        {
            // Polls once per frame. If the state is never reached, the step never completes.
            while (InGameCycleController.CurrentInGameState != state)
            {
                yield return null;
            }
            OnActionCompleted();
        }
    }
}
