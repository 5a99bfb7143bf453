/*
 * Runs one match-3 level from loading to unloading, and decides when it is won or lost. Loading
 * builds the model banks, resources, win conditions, tunnel and grid in order. After that,
 * startGame, resume and pause move the state through a pause counter, finishGame turns the pending
 * result into a win or a loss, and unloadLvl tears it all down again. Each player move or boost
 * ends a step, and the next step re-evaluates conditions and resources to choose between awaiting
 * input, pre-win and pre-loss. Result changes and other follow-up actions wait in a queue that
 * runs only once nothing is happening, as measured by the activity deadline and frame count that
 * Update maintains. loadLvl, finishGame and unloadLvl only log an error on a wrong state and carry
 * on.
 */
namespace Assets.scripts.inGame.InGameCycleController
{
    using UnityEngine;
    using System.Collections;
    using Assets.Scripts.inGame.grid;
    using System.Collections.Generic;
    using Assets.scripts.JewelBay.Helpers;
    using Assets.Modules.utils;
    using Assets.Modules.utils.singletone;
    using System;
    using Assets.Scripts.inGame.scoreManager;
    using Assets.scripts.inGame.grid.GridDataStrategies;
    using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
    using Assets.scripts.inGame.boosts;
    using Assets.Modules.utils.TypeUtils;
    using Assets.scripts.inGame.blockGenerator;
    using System.Linq;

    /// <summary>
    /// Keeps the state machine, the game result, the activity queue and the idle timers. The
    /// collapse, hint and grid analysis hooks (solveCollapse, ShowHint, AnalyzeGrid) and the on…
    /// state hooks are virtual, and several are empty here.
    /// </summary>
    public abstract class BaseInGameCycleController: AbstractInGameCycleController
    {
        #region mainObjects

        /// <summary>
        /// Seconds of unbroken idleness that Update adds up before it queues PlayWindAnimation. Any
        /// activity resets the count.
        /// </summary>
        [SerializeField]
        private float windAnimDelay = 5f;
        /// <summary>
        /// windWaitTime is the pause between wave fronts in WindAnimation; one front advances per
        /// wait.
        /// </summary>
        [HeaderAttribute("Wind Animation")]
        [SerializeField]
        private float windWaitTime = 0.1f;
        public GridDataManager GridDataManager;

        [HeaderAttribute("Collapse solver")]
        [SerializeField]
        protected CollapseSolver collapseSolver;

        [HeaderAttribute("State controllers")]
        [SerializeField]
        protected BasePreWinController _preWinController;
        /// <summary>
        /// Counts how many times the game entered pre-loss. AfterPreLoseGameState raises it and
        /// PreloseCount reads it.
        /// </summary>
        protected int _preloseCounter = 0;


        [NonSerialized]
        public Damaging.DamagingManager DamagingManager;
        /// <summary>
        /// Passed to the damaging controller factory's Init in onLoadLvl.
        /// </summary>
        [Space]
        public bool singleDamage = true;

        [Header("Boosts")]
        [SerializeField]
        protected BoostSwitcher boostController;

        [NonSerialized]
        public bool isWindAnimationPlayed = false;

        /// <summary>
        /// Counts finished steps that were grid modifications; a boost use leaves it unchanged (see
        /// finishStep). Loading resets it to 0.
        /// </summary>
        protected int currentStep;
        #region mainClasses


        [NonSerialized]
        public Transform ExplosionsStorage;


        private long levelStartID = 0;
        /// <summary>
        /// WindAnimation clears this while the wave runs, so Update does not snap block transforms
        /// back to zero mid-animation; EndWindAnimation sets it again.
        /// </summary>
        [HeaderAttribute("Проверяем CellPositions ")]
        [HeaderAttribute("Выключи, чтобы можно было двигать блоки")]
        public bool checkCellPoses = true;


        [SerializeField]
        [Header("Grid")]
        GridOperationsHelper _gridOperationsHelper;

        [Header("Score manager")]
        [SerializeField]
        protected ScoreManager scoreManager;

        #endregion

        [Header("Model banks")]

        [SerializeField]
        private List<Assets.modules.Match3InGameModels.Providers.GridElements.blocks.BlockModelProvider> _blockModelBankExtension;
        [SerializeField]
        private ModelBankProvider _cellModelBankProvider;
        [SerializeField]
        private List<CellModelProvider> _cellModelBankExtension;
        [SerializeField]
        private List<CellModelProvider> _blockGenerationRuleModelBankExtension;

        /// <summary>
        /// startDelay postpones the EnterInInGame event after startGame. _hintDelay is how many
        /// seconds input must be awaited before ShowHint is queued.
        /// </summary>
        [Header("Other delays")]
        [SerializeField]
        private float startDelay;
        [SerializeField]
        private float _hintDelay;

        #endregion
        #region shadow states
        /// <summary>
        /// Receives the EnterInInGame, FirstInGameResume and NextStep game events this controller
        /// raises.
        /// </summary>
        protected UnityUtils.GameEventModule.GameEventManager eventManager;

        AbstractInGameCycleController.InGameState _currentInGameState = AbstractInGameCycleController.InGameState.notInited;
        AbstractInGameCycleController.GameResult _currentGameResult = AbstractInGameCycleController.GameResult.unknown;

        LvlModel _currentLvl = null;

        /// <summary>
        /// The update methods rebuild the ended-resource and unexecuted-condition lists as new
        /// lists rather than editing them; the public properties hand out copies.
        /// </summary>
        List<InGameResource> _currentInGameResources = new List<InGameResource>();
        List<InGameResource> _currentEndedInGameResources = new List<InGameResource>();
        List<WinCondition> _currentWinConditions = new List<WinCondition>();
        List<WinCondition> _currentUnexecutedWinConditions = new List<WinCondition>();

        /// <summary>
        /// moves counts every finished intervention, boosts included. It is sent as the NextStep
        /// count before it is incremented, so the first step reports 0.
        /// </summary>
        int moves = 0;
        int _winStep = 0;
        bool forcedInGameResult = false;

        UserIntervention lastUserInterventionType = UserIntervention.gridModification;
        /// <summary>
        /// Set while a step waits for the player, and cleared by finishUserInterventionAwaiting.
        /// Update runs hints and grid data processing only while it is set.
        /// </summary>
        bool userInterventionAwaiting = false;

        BlockModelBank _blockModelBank;
        ModelBank _cellModelBank;
        ModelBank _blockGenerationRuleModelBank;

        /// <summary>
        /// Both of these bank providers are looked up from SceneComponentProvider on every read;
        /// the cell bank provider is a serialized field instead.
        /// </summary>
        ModelBankProvider _blockModelBankProvider
        {
            get
            {
                return (BlockModelBankProvider)SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider));
            }
        }

        ModelBankProvider _blockGenerationRuleModelBankProvider
        {
            get
            {
                return (GenerationRulesModelBankProvider)SceneComponentProvider.GetComponent(typeof(GenerationRulesModelBankProvider));
            }
        }

        private TunnelController tunnelController;

        /// <summary>
        /// _currentHintDelay adds up awaiting time in Update; HideHint zeroes it, and so does every
        /// frame in which input is not awaited. currentWindAnimDelay does the same for idle time.
        /// </summary>
        private float _currentHintDelay;
        protected bool _isHintShown;
        private float currentWindAnimDelay;

        protected bool isLastUserInterventionContainsCombo;
        protected int _pauseCounter;
        protected UniversalAnalytics.IngameEventsTracker _ingameEventsTracker;
        /// <summary>
        /// Makes OnFirstResume, and with it onStartGame, run once per loaded level; onLoadLvl sets
        /// it back to true.
        /// </summary>
        private bool firstResume = true;

        #endregion
        #region endproperties

        InGameResourceFactoryController inGameResourceFactory
        {
            get { return (InGameResourceFactoryController)SceneComponentProvider.GetComponent(typeof(InGameResourceFactoryController)); }
        }
        WinConditionFactoryController winConditionFactory
        {
            get { return (WinConditionFactoryController)SceneComponentProvider.GetComponent(typeof(WinConditionFactoryController)); }
        }

        #endregion properties

        /// <summary>
        /// The state and result events pass the previous value, then the new one. StartStep fires
        /// when the player may act; FinishStepEvent fires with the intervention type when a step
        /// ends.
        /// </summary>
        public override event Action<InGameState, InGameState> CurrentInGameStateChangeEventHandler;
        public override event Action<GameResult, GameResult> CurrentGameResultChangeEventHandler;
        public override event Action StartStep;
        public override event Action<UserIntervention> FinishStepEvent;
        public override event Action WinStepCountChangeEventHandler;
        /// <summary>
        /// ActionSequenceStarted fires when a boost that is not a pre-game boost is used.
        /// NothingHappened fires from Update on every idle frame.
        /// </summary>
        public event Action ActionSequenceStarted;
        public event Action NothingHappened;


        public override AbstractInGameCycleController.InGameState CurrentInGameState
        {
            get { return currentInGameState; }
        }

        public override AbstractInGameCycleController.GameResult CurrentGameResult
        {
            get { return currentGameResult; }
        }

        public override LvlModel CurrentLvl
        {
            get { return this._currentLvl; }
        }


        /// <summary>
        /// Each of these four properties returns a fresh copy, so callers cannot change the
        /// controller's lists and do not see later changes.
        /// </summary>
        public override List<InGameResource> CurrentInGameResources
        {
            get { return new List<InGameResource>(_currentInGameResources); }
        }

        public override List<InGameResource> CurrentEndedInGameResources
        {
            get { return new List<InGameResource>(_currentEndedInGameResources); }
        }

        public override List<WinCondition> CurrentWinConditions
        {
            get { return new List<WinCondition>(_currentWinConditions); }
        }

        public override List<WinCondition> CurrentUnexecutedWinConditions
        {
            get { return new List<WinCondition>(_currentUnexecutedWinConditions); }
        }

        public override int CurrentScore
        {
            get { return this.ScoreManager.Score; }
        }

        public override int WinStepCount
        {
            get { return _winStep; }
            set
            {
                // Setting an equal value raises nothing; only a real change raises
                // WinStepCountChangeEventHandler.
                if (value == this._winStep)
                {
                    return;
                }
                this._winStep = value;
                if (this.WinStepCountChangeEventHandler != null)
                {
                    this.WinStepCountChangeEventHandler();
                }
            }
        }


        public override bool ForcedInGameResult
        {
            get
            {
                return forcedInGameResult;
            }
        }

        public override bool IsUserInterventionAwating
        {
            get
            {
                return userInterventionAwaiting;
            }
        }

        public override UserIntervention LastUserInterventionType
        {
            get
            {
                return lastUserInterventionType;
            }
        }
        public override bool IsLastUserInterventionContainsCombo
        {
            get
            {
                return this.isLastUserInterventionContainsCombo;
            }
        }

        public int BaseLevelReward
        {
            get
            {
                // A season whose Id is 35 pays double, 110 instead of 55. This needs a loaded
                // level with an episode and a season.
                return CurrentLvl.Episode.Season.Id == 35 ? 55 * 2 : 55;
            }
        }

        public override int PreloseCount { get { return _preloseCounter; } }
        public override BoostSwitcher BoostController
        {
            get
            {
                return this.boostController;
            }
        }

        public override CellPositionDamagingControllerFactory SubCellPositionDamagingControllerFactory
        {
            get
            {
                return (CellPositionDamagingControllerFactory)SceneComponentProvider.GetComponent(typeof(CellPositionDamagingControllerFactory));
            }
        }

        public override CollapseSolver CollapseSolver
        {
            get
            {
                return this.collapseSolver;
            }
        }

        public override InGameGrid Grid
        {
            get
            {
                return (InGameGrid) SceneComponentProvider.GetComponent(typeof(InGameGrid));
            }
        }

        public override ScoreManager ScoreManager
        {
            get
            {
                return this.scoreManager;
            }
        }

        public override BlockModelBank BlockModelBank
        {
            get { return _blockModelBank; }
        }

        public override ModelBank CellModelBank
        {
            get { return _cellModelBank; }
        }

        public override ModelBank BlockGenerationRuleModelBank
        {
            get { return _blockGenerationRuleModelBank; }
        }

        public override TunnelController ActualTunnelController
        {
            get { return tunnelController; }
        }

        public BasePreWinController preWinController
        {
            get { return _preWinController; }
        }

        public UniversalAnalytics.IngameEventsTracker EventsTracker
        {
            get { return _ingameEventsTracker; }
        }


        /// <summary>
        /// Averages the progress of required win conditions only, each clamped to 0..1 first. For
        /// example, 0.5 and 1.4 give (0.5 + 1) / 2 = 0.75. Optional conditions do not count.
        /// </summary>
        public override float Progress
        {
            get
            {
                float progress = 0f;
                int cnt = 0;
                foreach (var wc in _currentWinConditions)
                {
                    if (!wc.winConditionModel.Required)
                        continue;

                    float p = wc.Progress;
                    if (p < 0)
                        p = 0;
                    if (p > 1)
                        p = 1;

                    progress += p;
                    cnt++;
                }
                return progress / cnt;
            }
        }

        public override bool IsBoss
        {
            get
            {
                return CurrentLvl.IsBoss || IsAnyBoss();
            }
        }

        public override int CurrentStep
        {
            get
            {
                return currentStep;
            }
        }

        /// <summary>
        /// Stamped with the Unix time on the first read and kept afterwards; 0 means not yet
        /// stamped.
        /// </summary>
        public long LevelStartID
        {
            get
            {
                if (levelStartID == 0)
                {
                    levelStartID = Assets.modules.utils.TimeUtils.GetUnixTimeStamp();
                }

                return levelStartID;
            }
        }

        /// <summary>
        /// Pre-win needs a controller and a level with an episode and a season. Outside the main
        /// season that is enough. In the main season, calcLvlNumber() + 1 must also reach
        /// prewinEnabledFrom: with the default 4, a level whose calcLvlNumber is 2 has no pre-win
        /// and one with 3 has it. DisablePreWin turns pre-win off by dropping the controller.
        /// </summary>
        public bool IsPreWinEnabled
        {
            get
            {
                var hasPreWinController = preWinController != null;
                var hasLvl = CurrentLvl != null;
                var hasEpisode = hasLvl && CurrentLvl.Episode != null;
                var hasSeason = hasEpisode && CurrentLvl.Episode.Season != null;
                var isMainSeason = hasSeason && CurrentLvl.Episode.Season.IsMain;

                return hasPreWinController && hasLvl && hasEpisode && hasSeason &&
                    (!isMainSeason || CurrentLvl.calcLvlNumber() + 1 >= prewinEnabledFrom);
            }
        }

        /// <summary>
        /// Threshold for IsPreWinEnabled, compared with calcLvlNumber() + 1 for main-season levels
        /// only.
        /// </summary>
        [Space]
        public int prewinEnabledFrom = 4;

        #region states

        /// <summary>
        /// Both state setters raise their change event only on an actual change, passing the
        /// previous value and then the new one.
        /// </summary>
        AbstractInGameCycleController.InGameState currentInGameState {
            get { return _currentInGameState; }
            set
            {
                if (_currentInGameState != value)
                {
                    var prevInGameState = _currentInGameState;
                    _currentInGameState = value;
                    if (this.CurrentInGameStateChangeEventHandler != null)
                    {
                        this.CurrentInGameStateChangeEventHandler.Invoke(prevInGameState, currentInGameState);
                    }
                }
            }
        }

        protected AbstractInGameCycleController.GameResult currentGameResult
        {
            get { return _currentGameResult; }
            set
            {
                if (_currentGameResult != value)
                {
                    var prevGameResult = _currentGameResult;
                    _currentGameResult = value;
                    if (this.CurrentGameResultChangeEventHandler != null)
                    {
                        this.CurrentGameResultChangeEventHandler.Invoke(prevGameResult, currentGameResult);
                    }
                }
            }
        }

        #endregion states

        #region public_methods

        /// <summary>
        /// Sets preWin directly, skipping both the win-condition check in _updateGameResult and the
        /// locking in onPreWinGameState.
        /// </summary>
        public void Win()
        {
            currentGameResult = GameResult.preWin;
        }

        #endregion

        #region state_pumping

        //unloaded -> loaded
        public override sealed void loadLvl(LvlModel lvl)
        {
            // Starts the load coroutine even when the state check fails. The state becomes loaded
            // only after onLoadLvl, grid building included, has completed.
            DebugConsole.Log("Level " + lvl.Title + " loaded");
            if (CurrentInGameState != InGameState.inited)
            {
                DebugConsole.Log("loadLvl Wrong CurrentInGameState: " + CurrentInGameState, LogType.Error, false);
            }
            this.StartCoroutine(Loading(lvl));
        }

        /// <summary>
        /// Sets state loaded, result unknown and step 0 only once onLoadLvl's coroutine has
        /// finished; DoStartGame polls for this loaded state.
        /// </summary>
        IEnumerator Loading(LvlModel lvl)
        {
            yield return onLoadLvl(lvl);
            currentInGameState = InGameState.loaded;
            currentGameResult = GameResult.unknown;
            this.currentStep = 0;
        }

        /// <summary>
        /// Forces a loss. The flag makes updateCurrentEndedInGameResources return true without
        /// recounting, and the null entry keeps the ended list non-empty. As a result,
        /// _updateGameResult never turns this preLoss back into unknown, and TryStartStep starts no
        /// further step.
        /// </summary>
        public void GoToLose()
        {
            unconditionalLose = true;
            _currentEndedInGameResources.Add(null);
            this.currentGameResult = GameResult.preLoss;
        }

        //loaded -> ready
        public override sealed void startGame()
        {
            // May be called before loading has finished; DoStartGame waits frame by frame until
            // the state is loaded.
            this.StartCoroutine(DoStartGame());
        }

        IEnumerator DoStartGame()
        {
            while (this.CurrentInGameState != AbstractInGameCycleController.InGameState.loaded)
            {
                yield return null;
            }

            // The counter starts at 1, so the game stays paused until the first resume() brings it
            // to 0. Only then do the controls open and the first step start.
            _pauseCounter = 1;
            currentInGameState = InGameState.started;
            this.StartCoroutine(AlertAboutStartGame());
        }

        //ready -> active
        public override sealed void resume()
        {
            // Each pause() adds one to the counter and each resume() takes one off; the game
            // resumes only when the counter reaches exactly 0. Example: while resumed, two pauses
            // give 2, the first resume gives 1 and returns, and the second gives 0 and resumes. A
            // resume while already at 0 is clamped back to 0 and does nothing.
            this._pauseCounter--;
            if (this._pauseCounter > 0)
            {
                return;
            }
            if (this._pauseCounter < 0)
            {
                this._pauseCounter = 0;
                return;
            }
            if (CurrentInGameState != InGameState.started && CurrentInGameState != InGameState.paused)
            {
                return;
            }

            onResume();

            // Checked again after onResume in case the counter rose meanwhile; the state then
            // stays unresumed.
            if (this._pauseCounter > 0)
            {
                return;
            }
            currentInGameState = InGameState.resumed;
            if (this.firstResume)
            {
                this.OnFirstResume();
            }
        }

        //active -> ready
        public override sealed void pause()
        {
            // Only the first pause, taking the counter from 0 to 1, does any work; nested pauses
            // only count.
            this._pauseCounter++;
            if (this._pauseCounter > 1)
            {
                return;
            }
            // The counter is 1 at this point, so this reduces to: go on only from the resumed or
            // paused state.
            if (CurrentInGameState != InGameState.resumed && (CurrentInGameState != InGameState.paused || this._pauseCounter <= 0))
            {
                return;
            }
            onPause();

            // Checked again in case onPause led to another pause call.
            if (this._pauseCounter > 1)
            {
                return;
            }
            currentInGameState = InGameState.paused;
        }

        //ready -> finished
        public override sealed void finishGame()
        {
            // Logs a wrong state but still finishes. onFinishGame turns the pending result into a
            // win or a loss before the state becomes finished.
            if (CurrentInGameState != InGameState.paused && CurrentInGameState != InGameState.resumed)
            {
                DebugConsole.Log("finishGame Wrong CurrentInGameState: " + CurrentInGameState, LogType.Error, false);
            }
            onFinishGame();

            currentInGameState = InGameState.finished;

            if (tunnelController != null)
            {
                tunnelController.Dispose();
            }
        }

        //finished -> inited
        public override sealed void unloadLvl()
        {
            // Logs a wrong state but still unloads and returns to inited, ready for the next
            // loadLvl.
            if (CurrentInGameState != InGameState.finished)
            {
                DebugConsole.Log("unloadLvl Wrong CurrentInGameState: " + CurrentInGameState, LogType.Error, false);
            }
            onUnloadLvl();
            currentInGameState = InGameState.inited;
        }

        /// <summary>
        /// Once the level is heading into pre-win, both lock and unlock requests are ignored here,
        /// so the controls stay as onPreWinGameState left them.
        /// </summary>
        public void TrySwitchAllControlls(bool val)
        {
            if (isGoingToPrewin)
                return;

            SwitchAllControlls(val);
        }

        #endregion state_pumping

        #region protected_methods

        #region unity_lifeCycle

        /// <summary>
        /// Registers itself for SceneComponentProvider lookups and fetches its managers.
        /// ExplosionsStorageParent must already be registered, because the transform of the
        /// looked-up object is read directly.
        /// </summary>
        protected virtual void Awake()
        {
            Assets.Modules.utils.singletone.SceneComponentProvider.RegisterComponent(typeof(BaseInGameCycleController), this);
            // Created before any state change, because WaitForNothingToHappen depends on this
            // queue.
            waitForNothingToHappenCallQueue = new Queue<Action>();
            eventManager = (UnityUtils.GameEventModule.GameEventManager)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(UnityUtils.GameEventModule.GameEventManager));
            GridDataManager = (GridDataManager)Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(GridDataManager));
            DamagingManager = (Damaging.DamagingManager) SceneComponentProvider.GetComponent(typeof(Damaging.DamagingManager));
            ExplosionsStorage = (SceneComponentProvider.GetComponent(typeof(ExplosionsStorageParent)) as ExplosionsStorageParent).transform;

            // Moves from notInited to inited and raises the state change event.
            currentInGameState = InGameState.inited;
            framesSinceLastActivity = 0;
        }

        /// <summary>
        /// Order matters here. The model banks come first, then resources, tunnel and win
        /// conditions. The grid build is then awaited, and only after it are the grid events,
        /// damaging factory, collapse solver, boosts, score manager and input wired to the grid.
        /// </summary>
        protected virtual IEnumerator onLoadLvl(LvlModel lvl)
        {
            this._currentLvl = lvl;
            _ingameEventsTracker = new UniversalAnalytics.IngameEventsTracker();
            this.moves = 0;
            this.forcedInGameResult = false;
            this.firstResume = true;
            this.isGoingToPrewin = false;
            this.collapseSolver.disableFlyThroughHoles = lvl.InGame.DisableFlyThroughHoles;

            initModelBanks();

            initInGameResources();

            if (CurrentLvl.InGame.Tunnel != null && CurrentLvl.InGame.Tunnel.IsValid)
            {
                tunnelController = new TunnelController(CurrentLvl, Grid);
            }

            initWinConditions();
            yield return Grid.buildGrid(CurrentLvl);

            Grid.GridSectorIsGoingToChange += OnGridSectorIsGoingToChange;
            Grid.GridSectorChanged += OnGridSectorChanged;

            SubCellPositionDamagingControllerFactory.Init(Grid, singleDamage);
            this.CollapseSolver.Init(Grid);
            if (this.BoostController != null)
            {
                this.BoostController.init();
                // Boosts stay locked and input gets a lock owned by this controller. The first
                // resume releases both through onResume.
                this.BoostController.isLock = true;
                this.BoostController.boostUsingEventHandler += this.onBoostUsingEvent;
                this.BoostController.boostActionCompleteEvent += this.onBoostActionCompleteEvent;
            }
            this.ScoreManager.init(new List<CellPositionDamagingControllerFactory>() { this.SubCellPositionDamagingControllerFactory });
            GridInputController.init(Grid, this.BoostController);
            GridInputController.AddLock(this);
        }

        protected virtual void onStartGame()
        {
            collapseSolver.StartCollapseLoop();
            startStep();
        }

        protected virtual void onPause()
        {
            SwitchAllControlls(true);
            this.PauseAutoActions();
        }

        /// <summary>
        /// Runs once per level. It starts the collapse loop and the first step, sends the analytics
        /// start event, starts the tunnel if it initialised, and raises FirstInGameResume with
        /// level, id and number (-1 without a level).
        /// </summary>
        protected virtual void OnFirstResume()
        {
            this.firstResume = false;
            onStartGame();
            _ingameEventsTracker.SendStartEvent();

            if (tunnelController != null && tunnelController.IsInited)
            {
                this.tunnelController.StartTunnelMechanic();
            }

            UnityUtils.GameEventModule.GameEventsArgs args = new UnityUtils.GameEventModule.GameEventsArgs(null);
            args.SetArg(Events.FirstInGameResume.Args.lvl, CurrentLvl);
            args.SetArg(Events.FirstInGameResume.Args.lvlId, CurrentLvl != null ? CurrentLvl.Id : -1);
            args.SetArg(Events.FirstInGameResume.Args.lvlNumber, CurrentLvl != null ? CurrentLvl.calcLvlNumber() : -1);

            eventManager.Notify(eventManager.RegisterGameEvent(AbstractInGameCycleController.Events.FirstInGameResume.name), args);
        }

        /// <summary>
        /// Re-evaluates the result first; the player is awaited and StartStep raised only while the
        /// result is still unknown. Auto actions resume and controls unlock either way, unless the
        /// level is heading into pre-win.
        /// </summary>
        protected virtual void onResume()
        {
            this.updateGameResult();
            if (this.currentGameResult == AbstractInGameCycleController.GameResult.unknown)
            {
                this.userInterventionAwaiting = true;
            }

            if (this.userInterventionAwaiting && this.currentGameResult == AbstractInGameCycleController.GameResult.unknown)
            {
                this.onStartUserInterventionAwaiting();
            }

            this.ResumeAutoActions();
            TrySwitchAllControlls(false);
        }

        protected virtual void onFinishGame()
        {
            updateGameResult();
            if (CurrentGameResult != GameResult.win && CurrentGameResult != GameResult.loss && CurrentGameResult != GameResult.preLoss)
            {
                // A level left before its result counts as forced: unknown ends as a loss and preWin
                // as a win. A pre-loss (a resource ran out) ends as an ordinary loss.
                forcedInGameResult = true;
            }
            // A win or loss result needs no conversion. unknown and preLoss become loss, and
            // preWin becomes win, each after its hook has run.
            switch (CurrentGameResult)
            {
                case GameResult.unknown:
                case GameResult.preLoss:
                    onLossGameState();
                    currentGameResult = GameResult.loss;
                    break;

                case GameResult.preWin:
                    onWinGameState();
                    currentGameResult = GameResult.win;
                    break;
            }
        }

        /// <summary>
        /// Tear-down runs roughly in reverse of onLoadLvl, with input locked first so no move
        /// arrives while parts are being deinitialised.
        /// </summary>
        protected virtual void onUnloadLvl()
        {
            GridInputController.AddLock(this);
            GridInputController.deinit();
            ScoreManager.deinit();
            if (this.BoostController != null)
            {
                this.BoostController.boostUsingEventHandler -= this.onBoostUsingEvent;
                this.BoostController.boostActionCompleteEvent -= this.onBoostActionCompleteEvent;
                this.BoostController.isLock = true;
                this.BoostController.deinit();                
            }
            this.CollapseSolver.Deinit();

            Grid.GridSectorIsGoingToChange -= OnGridSectorIsGoingToChange;
            Grid.GridSectorChanged -= OnGridSectorChanged;
            Grid.deinit();

            deinitWinConditions();
            if (tunnelController != null)
            {
                tunnelController.Dispose();
            }
            deinitInGameResources();
            deinitModelBanks();

            this.moves = 0;

            _ingameEventsTracker.Dispose();
        }

        /// <summary>
        /// Runs the subclass collapse, then begins a new step only if no resource has ended and no
        /// loss is forced; otherwise no step starts here.
        /// </summary>
        private void TryStartStep() {
            solveCollapse();
            if (updateCurrentEndedInGameResources() == false) {
                startStep();
            }
        }
        #endregion unity_lifeCycle

        /// <summary>
        /// Sets win directly, skipping the preWin stage and onWinGameState.
        /// </summary>
        public void WinToWin()
        {
            currentGameResult = GameResult.win;
        }

        /// <summary>
        /// With the controller gone, IsPreWinEnabled is false, so a preWin result is turned into a
        /// plain win.
        /// </summary>
        public override void DisablePreWin()
        {
            this._preWinController = null;
        }

        #region InGame_lifeCycle

        protected virtual void AnalyzeGrid()
        {
        }

        /// <summary>
        /// Two separate checks: unknown starts a normal step and preWin runs the next pre-win
        /// stage. Any other result starts nothing.
        /// </summary>
        private void startStep()
        {
            if (currentGameResult == GameResult.unknown)
            {
                onStartStep();
            }
            if (currentGameResult == GameResult.preWin)
            {
                StartPreWin();
            }
        }

        protected virtual void onStartStep()
        {
            updateCurrentEndedInGameResources();
            StartStepAfterCollapse();
        }
        /// <summary>
        /// An unknown result means the player is awaited. For preWin without pre-win enabled, the
        /// second updateGameResult takes the preWin branch and queues the final win.
        /// </summary>
        void StartStepAfterCollapse()
        {
            updateGameResult();
            if (currentGameResult == GameResult.unknown)
            {
                startUserInterventionAwaiting();
            }
            if (currentGameResult == GameResult.preWin && !IsPreWinEnabled)
            {
                //Проапдейтить резулт салдейт перезапустит старт степ и все станет норм
                updateGameResult();
            }
        }
        /// <summary>
        /// With pre-win on, StartPreWinStep receives ResumePreWin as its continuation, and a false
        /// return ends pre-win with onWinGameState and a queued win. With pre-win off, the result
        /// is re-evaluated first and a win is queued if it has not been reached yet.
        /// </summary>
        protected virtual void StartPreWin()
        {
            if (IsPreWinEnabled)
            {
                if (!preWinController.StartPreWinStep(ResumePreWin))
                {
                    onWinGameState();//для неинтерактивньыч преследующих - скейлджоент и т.д.
                    WaitForNothingToHappen(() => currentGameResult = AbstractInGameCycleController.GameResult.win);
                }
            }
            else
            {
                updateGameResult();
                if (CurrentGameResult != GameResult.win)
                {
                    onWinGameState();//для неинтерактивньыч преследующих - скейлджоент и т.д.
                    WaitForNothingToHappen(() => currentGameResult = GameResult.win);
                }
            }
        }

        /// <summary>
        /// Continuation after a pre-win step: it repeats StartPreWin while the result is still
        /// preWin, so steps chain until StartPreWinStep returns false.
        /// </summary>
        void ResumePreWin()
        {
            updateGameResult();
            if (CurrentGameResult == GameResult.preWin)
            {
                StartPreWin();
            }
        }

        protected virtual void NotifyActionSequenceStart(List<IShuffleFigure> target = null)
        {
            if (ActionSequenceStarted != null)
            {
                ActionSequenceStarted();
            }
        }

        /// <summary>
        /// If the game is not resumed yet, only the flag is set, and onResume opens the controls
        /// later.
        /// </summary>
        protected virtual void startUserInterventionAwaiting()
        {
            userInterventionAwaiting = true;
            if (currentInGameState == InGameState.resumed)
            {
                onStartUserInterventionAwaiting();
            }
        }

        /// <summary>
        /// Skipped entirely during the pre-win transition, so the controls stay locked and
        /// StartStep is not raised.
        /// </summary>
        protected virtual void onStartUserInterventionAwaiting()
        {
            if (isGoingToPrewin)
                return;

            //активируем поле ввода и бустерки
            SwitchAllControlls(false);
            if (StartStep != null)
            {
                StartStep();
            }
        }

        protected virtual void onStartGridModification()
        {

        }

        protected virtual void onBreakeGridModification()
        {

        }

        /// <summary>
        /// Reports 0.1 s of activity so queued actions wait for the move's effects, then ends the
        /// step as a grid modification and tries to start the next one.
        /// </summary>
        protected virtual void onCompleteGridModification()
        {
            ConfirmActivityFor(0.1f);
            this.lastUserInterventionType = UserIntervention.gridModification;
            this.finishUserInterventionAwaiting();
            TryStartStep();
        }

        protected virtual void onStartBoostUsing()
        {

        }

        protected virtual void onBreakeBoostUsing()
        {

        }

        /// <summary>
        /// Pre-game boosts do not end a step. Any other boost raises ActionSequenceStarted and ends
        /// the step as a boost use, which does not add to currentStep. The next step waits for
        /// onBoostActionCompleteEvent.
        /// </summary>
        protected virtual void onBoostUsingEvent(Boost boost)
        {
            if (boost.isPreInGameBoost)
            {
                return;
            }
            NotifyActionSequenceStart();
            this.onCompleteBoostUsing();
        }

        /// <summary>
        /// Pre-game boosts are ignored here, as in onBoostUsingEvent. Others resume auto actions
        /// before trying the next step.
        /// </summary>
        protected virtual void onBoostActionCompleteEvent(Boost boost)
        {
            
            if (boost.isPreInGameBoost)
            {
                return;
            }
            ResumeAutoActions();
            TryStartStep();
        }

        protected virtual void onCompleteBoostUsing()
        {
            this.lastUserInterventionType = UserIntervention.boostUsing;
            this.finishUserInterventionAwaiting();
        }

        /// <summary>
        /// A restored resource reopens the controls that onInGameResourceHasRanOutEvent locked.
        /// </summary>
        protected virtual void onResourceRestored(InGameResource resource)
        {
            SwitchAllControlls(false);
        }

        /// <summary>
        /// Locks the controls at once, but evaluates the result only once nothing is happening, so
        /// effects still running can finish the level first.
        /// </summary>
        protected virtual void onInGameResourceHasRanOutEvent(object sender, InGameResource.InGameResourcesEventArgs eArgs)
        {
            SwitchAllControlls(true);
            WaitForNothingToHappen(updateGameResult);
        }

        /// <summary>
        /// Locks the controls and hides the hint before finishStep raises the step events.
        /// </summary>
        protected void finishUserInterventionAwaiting()
        {
            this.userInterventionAwaiting = false;
            HideHint();
            SwitchAllControlls(true);
            finishStep();
        }

        /// <summary>
        /// A WindAnimation value of 0 turns the effect off; 1, 2 and 3 choose how the wave follows
        /// the grid in WindAnimation.
        /// </summary>
        public void PlayWindAnimation()
        {
            if (_currentLvl.InGame.WindAnimation == 0)
                return;

            StartCoroutine(WindAnimation());
        }

        /// <summary>
        /// Sends a wave from every generator cell through the grid, advancing one cell per front
        /// every windWaitTime seconds, and then starts a collapse. Marking cells UsedByAnimation
        /// keeps the wave from moving onto a cell twice. Whenever the result stops being unknown or
        /// the game is finished, the wave stops early and cleans up through EndWindAnimation.
        /// </summary>
        IEnumerator WindAnimation()
        {
            if (CurrentGameResult != AbstractInGameCycleController.GameResult.unknown)
            {
                yield break;
            }
            if (currentInGameState == AbstractInGameCycleController.InGameState.finished)
            {
                yield break;
            }
            if (Grid == null || collapseSolver == null)
            {
                yield break;
            }
            InGameGrid upperGrid = Grid;
            // Cell position checks and collapses are paused while the wave runs, so blocks are not
            // moved underneath it.
            checkCellPoses = false;
            collapseSolver.IsPaused = true;
            isWindAnimationPlayed = true;

            var upperH = upperGrid.height;
            var upperW = upperGrid.width;
            var cellPos = new List<CellPosition>();
            var cellWait = new List<CellPosition>();
            CellPosition lastAnimatedCellPosition = null;
            //закидываем клетки с генераторами, от которых пойдёт анимация
            for (int i = 0; i < upperH; i++)
            {
                for (int j = 0; j < upperW; j++)
                {
                    // The indexer takes the column first: j runs over the width and i over the
                    // height.
                    if (upperGrid[j, i] == null || upperGrid[j, i].cell == null || upperGrid[j, i].generator == null)
                    {
                        continue;
                    }
                    upperGrid[j, i].UsedByAnimation = true;
                    cellPos.Add(upperGrid[j, i]);
                }
            }
            // One frame passes before the first front, and the abort checks are repeated after it.
            yield return null;
            if (CurrentGameResult != AbstractInGameCycleController.GameResult.unknown)
            {
                EndWindAnimation(upperGrid, upperH, upperW);
                yield break;
            }
            if (currentInGameState == AbstractInGameCycleController.InGameState.finished)
            {
                EndWindAnimation(upperGrid, upperH, upperW);
                yield break;
            }

            if (upperGrid == null)
            {
                yield break;
            }

            // cellPos holds the moving fronts and cellWait the cells where a front stopped; the
            // loop ends when both are empty.
            while (cellPos.Count != 0 || cellWait.Count != 0)
            {
                //если список клеток для анимации пуст, закидываем в него из ждущих
                if (cellPos.Count == 0)
                {
                    // Scans from the end, discarding null or already visited entries, and revives
                    // only the first usable cell; the break keeps it to one per empty round.
                    for (int i = cellWait.Count - 1; i >= 0; i--)
                    {
                        if (cellWait[i] == null)
                        {
                            cellWait.RemoveAt(i);
                            continue;
                        }
                        if (cellWait[i].UsedByAnimation)
                        {
                            cellWait.RemoveAt(i);
                            continue;
                        }
                        cellWait[i].UsedByAnimation = true;
                        cellPos.Add(cellWait[i]);
                        cellWait.RemoveAt(i);
                        break;
                    }
                }

                // Walks backwards so that RemoveAt(i) and newly appended cells do not disturb
                // fronts still to be processed. Cells appended during this pass are first played
                // on the next pass.
                for (int i = cellPos.Count - 1; i >= 0; i--)
                {
                    if (cellPos[i] == null)
                    {
                        continue;
                    }
                    // A waiting cell joins the fronts when it has the same gravity as this front
                    // and shares its column or its row.
                    for (int j = cellWait.Count - 1; j >= 0; j--)
                    {
                        if (cellWait[j] == null || cellPos[i].gravityDir != cellWait[j].gravityDir || (cellPos[i].globalCol != cellWait[j].globalCol && cellPos[i].globalRow != cellWait[j].globalRow))
                        {
                            continue;
                        }
                        if (cellWait[j].UsedByAnimation)
                        {
                            cellWait.Remove(cellWait[j]);
                            continue;
                        }
                        cellWait[j].UsedByAnimation = true;
                        cellPos.Add(cellWait[j]);
                        cellWait.Remove(cellWait[j]);
                    }
                    // Remembered so the end of the wave can wait for this cell's animationTime.
                    lastAnimatedCellPosition = cellPos[i];
                    cellPos[i].PlayWindAnimation();

                    CellPosition gravCell = null;

                    // The next cell is the neighbour in the gravity direction, in sector-local
                    // coordinates: Down is row - 1, Up row + 1, Left column - 1 and Right column +
                    // 1. If that neighbour has no cell or was already visited, fallDir is tried
                    // the same way.
                    switch (cellPos[i].gravityDir)
                    {
                        case (int)CellPosition.GravityDir.Down:
                            gravCell = upperGrid.GetCellPositionForced(cellPos[i].currentSectorLocalCol, cellPos[i].currentSectorLocalRow - 1);
                            break;
                        case (int)CellPosition.GravityDir.Up:
                            gravCell = upperGrid.GetCellPositionForced(cellPos[i].currentSectorLocalCol, cellPos[i].currentSectorLocalRow + 1);
                            break;
                        case (int)CellPosition.GravityDir.Left:
                            gravCell = upperGrid.GetCellPositionForced(cellPos[i].currentSectorLocalCol - 1, cellPos[i].currentSectorLocalRow);
                            break;
                        case (int)CellPosition.GravityDir.Right:
                            gravCell = upperGrid.GetCellPositionForced(cellPos[i].currentSectorLocalCol + 1, cellPos[i].currentSectorLocalRow);
                            break;
                    }
                    if (gravCell == null || gravCell.cell == null || gravCell.UsedByAnimation)
                    {
                        switch (cellPos[i].fallDir)
                        {
                            case (int)CellPosition.GravityDir.Down:
                                gravCell = upperGrid.GetCellPositionForced(cellPos[i].currentSectorLocalCol, cellPos[i].currentSectorLocalRow - 1);
                                break;
                            case (int)CellPosition.GravityDir.Up:
                                gravCell = upperGrid.GetCellPositionForced(cellPos[i].currentSectorLocalCol, cellPos[i].currentSectorLocalRow + 1);
                                break;
                            case (int)CellPosition.GravityDir.Left:
                                gravCell = upperGrid.GetCellPositionForced(cellPos[i].currentSectorLocalCol - 1, cellPos[i].currentSectorLocalRow);
                                break;
                            case (int)CellPosition.GravityDir.Right:
                                gravCell = upperGrid.GetCellPositionForced(cellPos[i].currentSectorLocalCol + 1, cellPos[i].currentSectorLocalRow);
                                break;
                        }
                    }

                    if (gravCell != null && gravCell.cell != null && !gravCell.UsedByAnimation)
                    {
                        // The modes differ in when the front moves on. Mode 1 needs equal gravity,
                        // mode 2 needs the next cell's fallDir to be other than -1, and mode 3 is
                        // like 1 but parks a different cell. A front that cannot move parks a cell
                        // in cellWait and stops.
                        switch (CurrentLvl.InGame.WindAnimation)
                        {
                            case 1:
                                if (gravCell.gravityDir == cellPos[i].gravityDir)
                                {
                                    gravCell.UsedByAnimation = true;
                                    cellPos[i] = gravCell;
                                }
                                else
                                {
                                    cellWait.Add(gravCell);
                                    cellPos.RemoveAt(i);
                                }
                                break;
                            case 2:
                                if (gravCell.fallDir != -1)
                                {
                                    gravCell.UsedByAnimation = true;
                                    cellPos[i] = gravCell;
                                }
                                else
                                {
                                    cellWait.Add(gravCell);
                                    cellPos.RemoveAt(i);
                                }
                                break;
                            case 3:
                                if (gravCell.gravityDir == cellPos[i].gravityDir)
                                {
                                    gravCell.UsedByAnimation = true;
                                    cellPos[i] = gravCell;

                                }
                                else
                                {
                                    // Mode 3 parks the current cell's neighbour in the next cell's
                                    // gravity direction, read through the Grid indexer. If that
                                    // neighbour is null, the waiting-cell scan drops it later.
                                    CellPosition gravGravCell = null;
                                    switch (gravCell.gravityDir)
                                    {
                                        case (int)CellPosition.GravityDir.Down:
                                            gravGravCell = Grid[cellPos[i].currentSectorLocalCol, cellPos[i].currentSectorLocalRow - 1];
                                            break;
                                        case (int)CellPosition.GravityDir.Up:
                                            gravGravCell = Grid[cellPos[i].currentSectorLocalCol, cellPos[i].currentSectorLocalRow + 1];
                                            break;
                                        case (int)CellPosition.GravityDir.Left:
                                            gravGravCell = Grid[cellPos[i].currentSectorLocalCol - 1, cellPos[i].currentSectorLocalRow];
                                            break;
                                        case (int)CellPosition.GravityDir.Right:
                                            gravGravCell = Grid[cellPos[i].currentSectorLocalCol + 1, cellPos[i].currentSectorLocalRow];
                                            break;
                                    }

                                    cellWait.Add(gravGravCell);
                                    cellPos.RemoveAt(i);
                                }
                                break;
                        }
                    }
                    else
                    {
                        // No usable next cell, so this front ends.
                        cellPos.RemoveAt(i);
                    }
                }

                // The abort checks repeat after every front's wait.
                yield return new WaitForSeconds(windWaitTime);
                if (CurrentGameResult != AbstractInGameCycleController.GameResult.unknown)
                {
                    EndWindAnimation(upperGrid, upperH, upperW);
                    yield break;
                }
                if (currentInGameState == AbstractInGameCycleController.InGameState.finished)
                {
                    EndWindAnimation(upperGrid, upperH, upperW);
                    yield break;
                }
            }

            // Lets the last played cell's animation finish before cleanup and the collapse.
            if (lastAnimatedCellPosition != null)
            {
                yield return new WaitForSeconds(lastAnimatedCellPosition.animationTime);
            }

            yield return null;
            if (CurrentGameResult != AbstractInGameCycleController.GameResult.unknown)
            {
                EndWindAnimation(upperGrid, upperH, upperW);
                yield break;
            }
            if (currentInGameState == AbstractInGameCycleController.InGameState.finished)
            {
                EndWindAnimation(upperGrid, upperH, upperW);
                yield break;
            }
            if (upperGrid == null || collapseSolver == null)
            {
                EndWindAnimation(upperGrid, upperH, upperW);
                yield break;
            }
            // The wave ends as an early stop does, then a collapse is started at once.
            EndWindAnimation(upperGrid, upperH, upperW);
            this.collapseSolver.SolveCollapse();
        }

        /// <summary>
        /// Clears the visited marks across the whole grid so the next wave starts fresh, and
        /// restores checks and collapse.
        /// </summary>
        private void EndWindAnimation(InGameGrid upperGrid, int upperH, int upperW)
        {
            if (upperGrid != null)
            {
                for (int i = 0; i < upperH; i++)
                {
                    for (int j = 0; j < upperW; j++)
                    {
                        if (upperGrid[j, i] != null)
                        {
                            upperGrid[j, i].UsedByAnimation = false;
                        }
                    }
                }
            }
            checkCellPoses = true;
            isWindAnimationPlayed = false;
            if (collapseSolver != null)
            {
                collapseSolver.IsPaused = false;
            }
        }

        /// <summary>
        /// Analyses the grid only when every cell position is unlocked; otherwise it solves the
        /// collapse again.
        /// </summary>
        protected virtual void OnCollapseFinished()
        {
            if (Grid.isAllCellPositionsUnlocked == true)
            {
                this.AnalyzeGrid();
            }
            else
            {
                solveCollapse();
            }
        }

        /// <summary>
        /// A boost use leaves currentStep as it is and a grid modification advances it; both go on
        /// to onFinishStep.
        /// </summary>
        void finishStep()
        {
            if (this.LastUserInterventionType != UserIntervention.boostUsing)
            {
                this.currentStep++;
            }
            onFinishStep();
        }

        /// <summary>
        /// Raises FinishStepEvent, then the NextStep game event with level, id, number (-1 without
        /// a level) and the count of earlier interventions.
        /// </summary>
        protected virtual void onFinishStep()
        {
            if (this.FinishStepEvent != null)
            {
                this.FinishStepEvent(this.LastUserInterventionType);
            }

            UnityUtils.GameEventModule.GameEventsArgs args = new UnityUtils.GameEventModule.GameEventsArgs(null);
            args.SetArg(Events.NextStep.Args.lvl, CurrentLvl);
            args.SetArg(Events.NextStep.Args.lvlId, CurrentLvl != null ? CurrentLvl.Id : -1);
            args.SetArg(Events.NextStep.Args.lvlNumber, CurrentLvl != null ? CurrentLvl.calcLvlNumber() : -1);
            args.SetArg(Events.NextStep.Args.count, moves);
            eventManager.Notify(eventManager.RegisterGameEvent(AbstractInGameCycleController.Events.NextStep.name), args);

            moves++;
        }

        public float LastActivityTime { get { return lastActivityTime; } }

        /// <summary>
        /// Pausing stops the collapse solver and, through autoActionsPaused, keeps Update from
        /// starting grid data processing.
        /// </summary>
        protected virtual void PauseAutoActions()
        {
            collapseSolver.IsPaused = true;
            autoActionsPaused = true;
        }

        protected virtual void ResumeAutoActions()
        {
            collapseSolver.IsPaused = false;
            autoActionsPaused = false;
        }

        /// <summary>
        /// lastActivityTime is a deadline that may lie in the future; ConfirmActivityFor moves it
        /// forward and never back.
        /// </summary>
        protected float lastActivityTime = 0; //equals last Time.time when we had any activity
        const float INACTIVITY_TIMEOUT = 0.15f; //How much time we wait to declare a run a nothing happening activity

        bool autoActionsPaused = false;

        /// <summary>
        /// A collapse running at frame N keeps the controller busy through frames N+1 and N+2, and
        /// it counts as idle from N+3 on, once three frames have passed with the deadline behind
        /// Time.time.
        /// </summary>
        const int INACTIVITY_FRAMES = 3;
        protected int framesSinceLastActivity = 0;

        /// <summary>
        /// Each frame: refresh the activity tracking, and run the idle timers for wind and hints.
        /// While the player is awaited and all is settled, start grid data processing. When input
        /// is not awaited, an idle preWin result drives StartPreWin.
        /// </summary>
        protected virtual void Update()
        {
            if (collapseSolver.IsCollapsing)
            {
                lastActivityTime = Mathf.Max(lastActivityTime, Time.time);
            }
            // A deadline at or just behind Time.time (within 0.00001 s) counts as current, so a
            // frame with a collapse or a fresh deadline restarts the frame count instead of
            // advancing it.
            if (lastActivityTime < Time.time - 0.00001f)
            {
                framesSinceLastActivity++;
            }
            else
            {
                framesSinceLastActivity = 0;
            }

            if (IsSomethingHappening())
            {
                HideHint();
                currentWindAnimDelay = 0f;
            }
            else
            {
                // After more than windAnimDelay idle seconds, the timer restarts and a wind
                // animation is queued.
                if (this.currentWindAnimDelay > windAnimDelay)
                {
                    currentWindAnimDelay = 0;
                    WaitForNothingToHappen(PlayWindAnimation);
                }
                currentWindAnimDelay += Time.deltaTime;
                if (NothingHappened != null)
                {
                    NothingHappened();
                }
            }

            if (userInterventionAwaiting)
            {
                // Once the awaiting time passes _hintDelay with no hint shown, ShowHint is queued
                // and the frame ends here. The queue ignores a ShowHint that is already waiting.
                if (this._currentHintDelay > _hintDelay && !_isHintShown)
                {
                    WaitForNothingToHappen(ShowHint);
                    return;
                }
                else
                {
                    _currentHintDelay += Time.deltaTime;
                }
                
                // Grid data processing starts only when the grid is idle, not paused, all cells
                // are unlocked, the result is unknown and the manager is not executing. Its
                // completion handler unsubscribes itself.
                if (Grid != null && GridDataManager!=null && !IsSomethingHappening() && !autoActionsPaused && Grid.isAllCellPositionsUnlocked && currentGameResult == GameResult.unknown && !GridDataManager.IsExecuting)
                {
                    if (checkCellPoses)
                    {
                        CheckCellPositions();
                    }
                    GridDataManager.GridDataProcessingCompleted += OnGridDataManagerActionComplete;
                    GridDataManager.ProcessGridData();
                }
                return;
            }
            else
            {
                // An idle preWin result retries StartPreWin every frame.
                if (!IsSomethingHappening() && currentGameResult == GameResult.preWin)
                {
                    StartPreWin();
                }
                
            }
            // Reached only when input is not awaited, so the hint timer restarts for the next
            // awaiting phase.
            _currentHintDelay = 0;
        }

        /// <summary>
        /// Snaps each block in the current sector, its view and the view's first child back to
        /// local zero, removing any offset animations left.
        /// </summary>
        void CheckCellPositions()
        {
            if (Grid==null || Grid.currentSector == null || Grid.currentSector.allCellPositionList == null)
            {
                return;
            }

            var cellList = Grid.currentSector.allCellPositionList;
            for (int i = cellList.Count - 1; i >= 0; i--)
            {
                var cellPos = cellList[i];

                if (cellPos == null || cellPos.cell == null || cellPos.cell.block == null)
                {
                    continue;
                }

                var block = cellPos.cell.block;
                block.transform.localPosition = Vector3.zero;
                if (block.view == null)
                {
                    continue;
                }
                block.view.transform.localPosition = Vector3.zero;
                var child = block.view.transform.childCount > 0 ? cellPos.cell.block.view.transform.GetChild(0) : null;
                if (child == null)
                {
                    continue;
                }
                child.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// One-shot handler that unsubscribes itself. A collapse result counts as activity,
        /// restarting the frame count, before the collapse solver runs.
        /// </summary>
        void OnGridDataManagerActionComplete(bool collapse)
        {
            if (GridDataManager != null)
            {
                GridDataManager.GridDataProcessingCompleted -= OnGridDataManagerActionComplete;
            }
            if (collapse)
            {
                ConfirmActivityFor(0);
            }
            collapseSolver.SolveCollapse();
        }

        protected virtual void ShowHint()
        {

        }

        public virtual void HideHint()
        {
            _isHintShown = false;
            _currentHintDelay = 0;
        }

        protected virtual void solveCollapse()
        {
            
        }

        /// <summary>
        /// Passing true locks: input gets a lock owned by this controller and boosts are locked.
        /// Passing false releases only that lock, so locks held by other owners, such as the grid,
        /// stay in place.
        /// </summary>
        protected void SwitchAllControlls(bool toLock)
        {
            if (GridInputController != null)
            {
                if (toLock)
                {
                    GridInputController.AddLock(this);
                }
                else
                {
                    GridInputController.ReleaseLock(this);
                }
            }
            if (BoostController != null)
            {
                this.BoostController.isLock = toLock;
            }
        }

        bool isGoingToPrewin = false;
        /// <summary>
        /// Sets isGoingToPrewin, which TrySwitchAllControlls and onStartUserInterventionAwaiting
        /// check, so the controls stay locked until the next load resets the flag.
        /// </summary>
        protected virtual void onPreWinGameState()
        {
            isGoingToPrewin = true;
            SwitchAllControlls(true);
        }

        /// <summary>
        /// Runs after preWin is set. WinStepCount takes the pre-win step count, raising its event
        /// if the value changed, and then the first pre-win stage begins.
        /// </summary>
        protected virtual void AfterPreWinGameState()
        {
            WinStepCount = CalcPreWinSteps();
            StartPreWin();
        }

        /// <summary>
        /// The smallest getWinStepCount among the resources, or 0 when there are none; for example,
        /// 7 and 3 give 3.
        /// </summary>
        public override int CalcPreWinSteps()
        {
            if (_currentInGameResources.Count > 0)
            {
                int minWinStepCount = int.MaxValue;
                for (int i = 0; i < CurrentInGameResources.Count; i++)
                {
                    var resource = CurrentInGameResources[i];
                    var resourceWinStepCount = resource.getWinStepCount();
                    if (resourceWinStepCount < minWinStepCount)
                    {
                        minWinStepCount = resourceWinStepCount;
                    }
                }
                return minWinStepCount;
            }
            return 0;
        }


        protected virtual void onPreLossGameState()
        {
            SwitchAllControlls(true);
        }

        /// <summary>
        /// Runs after preLoss has been set, from the queued action in _updateGameResult.
        /// </summary>
        protected virtual void AfterPreLoseGameState()
        {
            _preloseCounter++;
        }

        protected virtual void onReUnknownGameState()
        {
        }

        protected virtual void onWinGameState()
        {
        }

        protected virtual void onLossGameState()
        {
        }

        #endregion InGame_lifeCycle

        #endregion

        #region private_methods

        /// <summary>
        /// Waits startDelay seconds, then raises EnterInInGame with level id and number, -1 when no
        /// level is loaded.
        /// </summary>
        IEnumerator AlertAboutStartGame()
        {
            yield return new WaitForSeconds(startDelay);

            UnityUtils.GameEventModule.GameEventsArgs eventArgs = new UnityUtils.GameEventModule.GameEventsArgs(null);
            eventArgs.SetArg(Events.EnterInInGame.Args.lvlId, CurrentLvl != null ? CurrentLvl.Id : -1);
            eventArgs.SetArg(Events.EnterInInGame.Args.lvlNumber, CurrentLvl != null ? CurrentLvl.calcLvlNumber() : -1);
            eventManager.Notify(eventManager.RegisterGameEvent(AbstractInGameCycleController.Events.EnterInInGame.name), eventArgs);
        }

        /// <summary>
        /// Blocks, cells and generation rules all go the same way. The level's models keep their
        /// Ids, each extension model gets the next Id above the level maximum, and the union goes
        /// into a new bank set on its provider. For example, level Ids 2, 5 and 9 give extensions
        /// 10, 11 and so on. With an empty level list the maximum stays int.MinValue, so extensions
        /// start at int.MinValue + 1.
        /// </summary>
        protected virtual void initModelBanks()
        {
            //BLOCKS
            int maxId = int.MinValue;
            for (int i = 0; i < _currentLvl.InGame.BlockBank.Count; i++)
            {
                BlockModel currentModel = _currentLvl.InGame.BlockBank[i];
                maxId = Math.Max(maxId, currentModel.Id);
            }
            int freeIdForAditionalModels = maxId + 1;

            // The set keeps each model once, as the model's own equality decides.
            var alredyPresentedBlocks = new HashSet<BlockModel>(_currentLvl.InGame.BlockBank);
            //Добавляем к модели по ссылке - избыточные блоки - используется для вин кондишнов
            for (int i = 0; i < _blockModelBankExtension.Count; i++)
            {
                var blockProvider = _blockModelBankExtension[i];
                var bm = (BlockModel)blockProvider.GetModel(typeof(BlockModel));
                //Удостоверяемся, что добавляемым префабам задан Id не конфликтующий с уже установленными для нашего уровня.
                bm.Id = freeIdForAditionalModels++;
                alredyPresentedBlocks.Add(bm);
            }
            _blockModelBank = new BlockModelBank(alredyPresentedBlocks);
            _blockModelBankProvider.modelBank = _blockModelBank;

            //CELLS
            int maxCellId = int.MinValue;
            for (int i = 0; i < _currentLvl.InGame.CellBank.Count; i++)
            {
                CellModel currentModel = _currentLvl.InGame.CellBank[i];
                maxCellId = Math.Max(maxCellId, currentModel.Id);
            }
            int freeCellIdForAditionalModels = maxCellId + 1;

            var alredyPresentedCells = new HashSet<CellModel>(_currentLvl.InGame.CellBank);
            for (int i = 0; i < _cellModelBankExtension.Count; i++)
            {
                var cellProvider = _cellModelBankExtension[i];
                var cm = (CellModel)cellProvider.GetModel(typeof(CellModel));
                //Удостоверяемся, что добавляемым префабам задан Id не конфликтующий с уже установленными для нашего уровня.
                cm.Id = freeCellIdForAditionalModels++;
                alredyPresentedCells.Add(cm);
            }
            _cellModelBank = new ModelBank(alredyPresentedCells.CastTo(typeof(CellModel)));
            _cellModelBankProvider.modelBank = _cellModelBank;

            //GENERATION RULES
            int maxGenerationRulesId = int.MinValue;
            for (int i = 0; i < _currentLvl.InGame.GenerationRulesModels.Count; i++)
            {
               GenerationRulesModel currentModel = _currentLvl.InGame.GenerationRulesModels[i];
                maxGenerationRulesId = Math.Max(maxGenerationRulesId, currentModel.Id);
            }
            int freeGenerationRulesIdForAditionalModels = maxGenerationRulesId + 1;

            var alredyPresentedRules = new HashSet<GenerationRulesModel>(_currentLvl.InGame.GenerationRulesModels);
            for (int i = 0; i < _blockGenerationRuleModelBankExtension.Count; i++)
            {
                var rulesProvider = _blockGenerationRuleModelBankExtension[i];
                var gm = (GenerationRulesModel)rulesProvider.GetModel(typeof(GenerationRulesModel));
                //Удостоверяемся, что добавляемым префабам задан Id не конфликтующий с уже установленными для нашего уровня.
                gm.Id = freeGenerationRulesIdForAditionalModels++;
                alredyPresentedRules.Add(gm);
            }
            _blockGenerationRuleModelBank = new ModelBank(alredyPresentedRules.CastTo(typeof(GenerationRulesModel)));
            _blockGenerationRuleModelBankProvider.modelBank = _blockGenerationRuleModelBank;
        }

        /// <summary>
        /// Null factory results are skipped. Each created resource is subscribed for running out
        /// and for being restored, then its object is activated.
        /// </summary>
        void initInGameResources()
        {
            _currentInGameResources.Clear();
            _currentEndedInGameResources.Clear();
            for (int i = 0; i < CurrentLvl.InGame.GameResourceModels.Count; i++)
            {
                InGameResourceModel model = CurrentLvl.InGame.GameResourceModels[i];
                InGameResource newInGameResource = inGameResourceFactory.createInGameResource(model);
                if (newInGameResource != null)
                {
                    _currentInGameResources.Add(newInGameResource);
                    newInGameResource.inGameResourceHasRanOutEventHandler += onInGameResourceHasRanOutEvent;
                    newInGameResource.OnResourceRestored += onResourceRestored;
                    newInGameResource.gameObject.SetActive(true);
                }
            }
        }

        void initWinConditions()
        {
            _currentWinConditions.Clear();
            _currentUnexecutedWinConditions.Clear();
            // Walks the level's models from last to first, so _currentWinConditions is in reverse
            // order of the level data.
            for (var i = CurrentLvl.InGame.WinConditionModels.Count - 1; i >= 0; i--)
            {
                WinConditionModel model = CurrentLvl.InGame.WinConditionModels[i];
                WinCondition newWinCondition = winConditionFactory.CreateWinCondition(model);
                if (newWinCondition != null)
                {
                    _currentWinConditions.Add(newWinCondition);
                    newWinCondition.onCompleteEventHandler += OnWinConditionComplete;
                }
            }
            // The analytics tracker created in onLoadLvl receives the condition list.
            _ingameEventsTracker.AddWinConditions(this._currentWinConditions);
        }

        /// <summary>
        /// Only detaches the banks from their providers; the bank fields are replaced on the next
        /// load.
        /// </summary>
        void deinitModelBanks()
        {
            _blockModelBankProvider.modelBank = null;
            _cellModelBankProvider.modelBank = null;
            _blockGenerationRuleModelBankProvider.modelBank = null;
        }

        /// <summary>
        /// Unsubscribes and destroys each resource object before clearing both lists.
        /// </summary>
        void deinitInGameResources()
        {
            for (int i = 0; i < _currentInGameResources.Count; i++)
            {
                InGameResource currentInGameResource = _currentInGameResources[i];
                currentInGameResource.inGameResourceHasRanOutEventHandler -= onInGameResourceHasRanOutEvent;
                currentInGameResource.OnResourceRestored -= onResourceRestored;
                UnityEngine.Object.Destroy(currentInGameResource.gameObject);
            }
            _currentInGameResources.Clear();
            _currentEndedInGameResources.Clear();
        }

        void deinitWinConditions()
        {
            for (int i = 0; i < _currentWinConditions.Count; i++)
            {
                WinCondition currentWinCondition = _currentWinConditions[i];
                currentWinCondition.onCompleteEventHandler -= OnWinConditionComplete;
                UnityEngine.Object.Destroy(currentWinCondition.gameObject);
            }
            _currentWinConditions.Clear();
            _currentUnexecutedWinConditions.Clear();
        }

        /// <summary>
        /// Any completed condition triggers a full re-evaluation of the result.
        /// </summary>
        void OnWinConditionComplete(WinCondition obj)
        {
            this.updateGameResult();
        }

        /// <summary>
        /// Returns whether any resource has ended. Once GoToLose has set the flag, it returns true
        /// without recounting and leaves the ended list, null entry included, as it was.
        /// </summary>
        bool updateCurrentEndedInGameResources()
        {
            //если когда-то уже запрашивался переход в состояние проигрыша то не пересчитываем
            //(предполагается что если ресурсы кончились, это навсегда)
            if (unconditionalLose)
            {
                return true;
            }

            List<InGameResource> endedInGameResources = new List<InGameResource>();
            for (int i = 0; i < _currentInGameResources.Count; i++)
            {
                if (_currentInGameResources[i].isEnded)
                {
                    endedInGameResources.Add(_currentInGameResources[i]);
                }
            }
            _currentEndedInGameResources = endedInGameResources;
            bool ended = _currentEndedInGameResources.Count > 0;
            return ended;
        }

        /// <summary>
        /// A condition counts as unexecuted when checkOnWin returns false; the list is replaced,
        /// not edited.
        /// </summary>
        void updateCurrentUnexecutedWinConditions()
        {
            List<WinCondition> unexecutedWinConditions = new List<WinCondition>();
            for (int i = 0; i < _currentWinConditions.Count; i++)
            {
                if (!_currentWinConditions[i].checkOnWin())
                {
                    unexecutedWinConditions.Add(_currentWinConditions[i]);
                }
            }
            _currentUnexecutedWinConditions = unexecutedWinConditions;
        }

        /// <summary>
        /// Refreshes conditions and resources first, so _updateGameResult decides on current data.
        /// </summary>
        public virtual void updateGameResult()
        {
            updateCurrentUnexecutedWinConditions();
            updateCurrentEndedInGameResources();
            _updateGameResult();
        }

        /// <summary>
        /// Moves the result one stage at a time: unknown to preWin or preLoss, preWin to win when
        /// pre-win is off, and preLoss back to unknown. The win, preWin and preLoss changes are
        /// queued through WaitForNothingToHappen, so they happen only once the grid is idle.
        /// </summary>
        protected virtual void _updateGameResult()
        {
            switch (CurrentGameResult)
            {
                case GameResult.unknown:

                    int cnt = 0;

                    for (int i = 0; i < _currentUnexecutedWinConditions.Count; i++)
                    {
                        WinCondition currentWinCondition = _currentUnexecutedWinConditions[i];
                        if (currentWinCondition.winConditionModel.Required)
                        {
                            cnt++;
                        }
                    }
                    // Win comes before loss: when all required conditions are met, preWin is
                    // chosen even if resources have ended. Optional conditions never block it; two
                    // required conditions met and one optional unmet give cnt 0.
                    if (cnt <= 0)
                    {
                        this.onPreWinGameState();
                        // The controls are locked now; the result change and AfterPreWinGameState
                        // follow once nothing is happening.
                        WaitForNothingToHappen(() =>
                        {
                            currentGameResult = GameResult.preWin;
                            AfterPreWinGameState();
                        });
                    }
                    else if(_currentEndedInGameResources.Count > 0)
                    {
                        // While effects run or CanSomethingHappen holds, the check is queued again
                        // instead of declaring a loss, so a cascade still running can win the
                        // level.
                        if (IsSomethingHappening() || CanSomethingHappen)
                        {
                            WaitForNothingToHappen(updateGameResult);
                            break;
                        }
                        this.onPreLossGameState();
                        WaitForNothingToHappen(() =>
                        {
                            currentGameResult = GameResult.preLoss;
                            AfterPreLoseGameState();
                        });

                    }
                    break;

                case GameResult.preWin:
                    if (!IsPreWinEnabled)
                    {
                        // Without pre-win, the base reward goes straight into PreWinCoinContainer
                        // before the win is queued.
                        PreWinCoinContainer.Result = BaseLevelReward;
                        this.onWinGameState();
                        WaitForNothingToHappen(() => currentGameResult = GameResult.win);
                    }
                    break;

                case GameResult.preLoss:
                    // If resources no longer count as ended, for example after a restore, the
                    // result returns to unknown.
                    if (_currentEndedInGameResources.Count <= 0)
                    {
                        onReUnknownGameState();
                        currentGameResult = GameResult.unknown;
                    }

                    break;
            }
        }
        #endregion private_methods

        /// <summary>
        /// True while the activity deadline lies ahead, or while fewer than INACTIVITY_FRAMES
        /// frames have passed since the last activity.
        /// </summary>
        public override bool IsSomethingHappening()
        {
            return Time.time < lastActivityTime || framesSinceLastActivity < INACTIVITY_FRAMES;
        }

        /// <summary>
        /// Example: a call with 0.1 at Time.time 10 keeps the controller busy until 10.1 and then
        /// for the frames INACTIVITY_FRAMES requires. A shorter call made later cannot shorten
        /// that.
        /// </summary>
        public override void ConfirmActivityFor(float time)
        {
            framesSinceLastActivity = 0;
            lastActivityTime = Mathf.Max(lastActivityTime, Time.time + time);
        }

        Queue<Action> waitForNothingToHappenCallQueue;
        bool waitForNoActivity = false;

        /// <summary>
        /// Queues an action to run once nothing is happening. An equal delegate that is already
        /// queued is not added again. One coroutine serves the whole queue, and a new one starts
        /// only when none is running.
        /// </summary>
        public override void WaitForNothingToHappen(Action p)
        {
            if (waitForNothingToHappenCallQueue.Contains(p))
            {
                return;
            }
            waitForNothingToHappenCallQueue.Enqueue(p);
            if (waitForNothingToHappenCallQueue.Count == 1 && !waitForNoActivity)
            {
                StartCoroutine(WaitForNoActivity());
            }
        }

        /// <summary>
        /// Runs the queued actions in order, one per idle moment. Each waits at least a frame, then
        /// sleeps out the remaining deadline or waits frame by frame until idle, so an action that
        /// causes activity delays the next one.
        /// </summary>
        IEnumerator WaitForNoActivity()
        {
            waitForNoActivity = true;
            while (waitForNothingToHappenCallQueue.Count > 0)
            {
                yield return null;
                while (true)
                {
                    // delay is how far the known deadline still lies ahead. When only the frame
                    // count keeps things busy, it is not positive, and single frames are awaited
                    // instead.
                    var delay = lastActivityTime - Time.time;
                    if (!IsSomethingHappening())
                    {
                        break;
                    }
                    if (delay > 0)
                    {
                        yield return new WaitForSeconds(delay);
                    }
                    else
                    {
                        yield return null;
                    }
                }
                if (waitForNothingToHappenCallQueue.Count > 0)
                {
                    var p = waitForNothingToHappenCallQueue.Dequeue();
                    p();
                }
                else
                {
                    break;
                }
            }
            // Cleared after the loop, so a later WaitForNothingToHappen starts a fresh coroutine.
            waitForNoActivity = false;
        }

        /// <summary>
        /// True when any get-some-block win condition targets a block whose View is "cats_octopus".
        /// With no win conditions, it logs a warning and returns false.
        /// </summary>
        private bool IsAnyBoss()
        {
            string[] bossNames = new[] { "cats_octopus" };
            if (bossNames == null || bossNames.Length == 0)
            {
                return false;
            }
            if (_currentWinConditions == null || _currentWinConditions.Count == 0)
            {
                Debug.LogWarning("No current win conditions");
                return false;
            }
            for (var i = 0; i < _currentWinConditions.Count; i++)
            {
                if (_currentWinConditions[i] is WinConditionGetSomeBlock)
                {
                    var c = _currentWinConditions[i] as WinConditionGetSomeBlock;
                    for (var j = 0; j < c.TargetBlocks.Count; j++)
                    {
                        for (var k = 0; k < bossNames.Length; k++)
                        {
                            if (c.TargetBlocks[j].View == bossNames[k])
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Input is locked with the grid as owner, separate from this controller's own lock, and
        /// boosts are locked for the sector change.
        /// </summary>
        void OnGridSectorIsGoingToChange()
        {
            GridInputController.AddLock(Grid);
            if (BoostController != null)
                BoostController.isLock = true;
            HideHint();
        }

        void OnGridSectorChanged()
        {
            // Goes through resume(), so the pause counter decides whether play actually resumes;
            // it then drops the grid's input lock and unlocks the boosts.
            resume();
            GridInputController.ReleaseLock(Grid);
            if (BoostController != null)
                BoostController.isLock = false;
        }
    }
}
