/*
 * Runs the swap-two-blocks game mode. On level load it wires the shuffle input controller's
 * selection events. When a selection finishes, it locks input and starts a coroutine that tweens
 * the swap, then tries a combo, then block chains, and otherwise swaps back and releases the lock.
 * A MatchesProcessor and a BlockChainDamager, both created at load, handle automatic matching and
 * chain destruction, and they pause and resume with the controller. Hints come from the shuffle
 * grid data's list of existing shuffles and mark the blocks involved plus the move-hint manager;
 * they are switched off once the result becomes preWin or loss. Handlers added in onLoadLvl are
 * removed in onUnloadLvl.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.grid.GridDataStrategies;
using Assets.scripts.inGame.shuffle;
using Assets.scripts.inGame.shuffle.shuffleCombo;
using Assets.Scripts.inGame.gridElement.cells.behaviours;
using Assets.Scripts.inGame.InputController;
using Assets.Scripts.inGame.shuffle.shuffleCombo;
using Assets.Scripts.inGame.shuffle.shuffleFigure.SizableFigure;
using InGame;
using Tweeners;
using Utils;

namespace Assets.scripts.inGame.InGameCycleController
{
    public class ShuffleInGameCycleController : BaseInGameCycleController
    {
        [Header("Player grid input controller")]
        public Assets.Scripts.inGame.InputController.ShufflePlayerGridInputController shuffleInputController;

        #region Bonuses
        [Header("Shuffle bonuses")]
        public BlockGenerationRuleEquel rainbowBlockGenerationRule;
        public BaseBlockGenerationRule hBlockGenerationRule;
        public BaseBlockGenerationRule vBlockGenerationRule;
        public BaseBlockGenerationRule crossBlockGenerationRule;
        public BaseBlockSetter insertBlockSetter;
        public BaseBlockSetter insertBlockSetter2;
        public BlockExplosionViewFactoyController explFactory;
        #endregion Bonuses
        #region Combos
        [Header("Shuffle combos")]
        public BaseShuffleComboFactoryController _shuffleComboFactory;
        #endregion

        [Header("Other shuffle things")]
        public ShuffleGridDataBehaviourStrategy _shuffleGridData;
        
        #region Adaptivity
        [Header("Adaptivity logic param")] 
        [SerializeField]
        public bool useTORVORIOBonusLogic;
        #endregion

        [SerializeField] protected List<Boost> _levelBoosts = new List<Boost>(); 
        
        /// <summary>
        /// Set in onLoadLvl from SceneComponentProvider. Every hint method calls into it, so hints
        /// depend on a level having been loaded.
        /// </summary>
        private InGame.CellPositionMoveHintManager cellPositionMoveHintManager;
        BlockGeneratorCellStrategy cachedBlockGeneratorCellStrategy;
        /// <summary>
        /// Finds the first BlockGeneratorCellStrategy in the scene on first use and caches it.
        /// While none is found the cache stays null, so the scene search runs again on every
        /// access.
        /// </summary>
        private BlockGeneratorCellStrategy blockGeneratorCellStrategy
        {
            get
            {
                if (null == cachedBlockGeneratorCellStrategy)
                {
                    cachedBlockGeneratorCellStrategy = FindObjectOfType(typeof(BlockGeneratorCellStrategy)) as BlockGeneratorCellStrategy;
                }
                return cachedBlockGeneratorCellStrategy;
            }
        }

		/// <summary>
		/// Pairs the number sets (1,5) and (5,1) with the rainbow rule and the second setter, (3,3)
		/// with the cross rule, (1,4) with the vertical rule and (4,1) with the horizontal rule.
		/// (1,3) and (3,1) get no rule, setter or explosion factory. Being virtual, a subclass can
		/// supply a different list.
		/// </summary>
		public virtual IShuffleFigureSelector CreateFigureSelector()
	    {
	        return new SizableShuffleFigureSelector(new List<BaseShuffleFigureModel>()
	        {
	           	new SizableShuffleFigureModel(1, 5, 0, rainbowBlockGenerationRule, insertBlockSetter2, explFactory),
	           	new SizableShuffleFigureModel(5, 1, 0, rainbowBlockGenerationRule, insertBlockSetter2, explFactory),
				new SizableShuffleFigureModel(3, 3, 1, crossBlockGenerationRule, insertBlockSetter, explFactory),
				new SizableShuffleFigureModel(1, 4, 2, vBlockGenerationRule, insertBlockSetter, explFactory),
				new SizableShuffleFigureModel(4, 1, 2, hBlockGenerationRule, insertBlockSetter, explFactory),
				new SizableShuffleFigureModel(1, 3, 3),
				new SizableShuffleFigureModel(3, 1, 3)
	        },
	        12,9);
	    }

        protected ShuffleTweenController shuffleTweenController;
        private IShuffleFigureSelector _figureSelector;
        private ShuffleDescription _shuffleDescription;

        /*
         * ------------------------------------------INIT-------------------------------------
         */

        #region inheritDoc Gettters

        private BaseShuffleComboFactoryController shuffleComboFactory
        {
            get { return _shuffleComboFactory; }
        }

        /// <summary>
        /// Builds the selector through the virtual CreateFigureSelector on first access and then
        /// reuses it, so an override takes effect only if it is in place before that first read.
        /// </summary>
        public IShuffleFigureSelector figureSelector
        {
            get
            {
                if (_figureSelector == null)
                {
                    _figureSelector = CreateFigureSelector();
                }

                return _figureSelector;
            }
        }

        public ShuffleGridDataBehaviourStrategy ShuffleGridData
        {
            get { return _shuffleGridData; }
        }

        public override PlayerGridInputController GridInputController
        {
            get { return shuffleInputController; }
        }

        /// <summary>
        /// Stores the description only while user input is awaited, so a description passed in at
        /// any other time is dropped. HideHint later uses the stored description to clear the block
        /// hints.
        /// </summary>
        public void UpdateShuffleHint(ShuffleDescription shuffleDescr)
        {
            if (IsUserInterventionAwating)
            {
                _shuffleDescription = shuffleDescr;
            }
        }

        #endregion inheritDoc Getters


        /// <summary>
        /// Also freezes automatic matching. matchesProcessor exists only after onLoadLvl, so this
        /// and ResumeAutoActions expect a loaded level.
        /// </summary>
        protected override void PauseAutoActions()
        {
            base.PauseAutoActions();
            matchesProcessor.Pause();
        }

        protected override void ResumeAutoActions()
        {
            base.ResumeAutoActions();
            matchesProcessor.Resume();
        }


	    /*
	     * ------------------------------------Events actions controlling-------------------------------
	     */


        protected BlockChainDamager blockChainDamager;
		/// <summary>
		/// Passed to the MatchesProcessor constructor in onLoadLvl, so changing it later has no
		/// effect on the current level.
		/// </summary>
		[SerializeField] private float autoMatchingDelay = 0.1f;
        protected MatchesProcessor matchesProcessor;
        /// <summary>
        /// Added to the tween duration for each forward swap. For example, with a 0.3 s tween, auto
        /// matches are delayed and activity is confirmed for 0.4 s.
        /// </summary>
        [SerializeField] protected float delayAutoMatchOnShuffle = 0.1f;
        /// <summary>
        /// Once false, ShowHint, ShowConcreteHint and HideHint all return at once. That is why
        /// OnGameResultChange hides the hint before clearing this flag.
        /// </summary>
        [SerializeField] public bool showHints = true;
        

	    #region inheritDoc Getters

	    /// <summary>
	    /// The checks short-circuit in this order, so collapse availability is checked only once
	    /// the grid has been analysed, and generation only when no collapse is available.
	    /// </summary>
	    public override bool CanSomethingHappen
	    {
	        get
	        {
                return !matchesProcessor.GridAnalyzed 
				|| CollapseSolver.CheckCollapseAvailability()
				|| blockGeneratorCellStrategy.CanSmthBeGenerated();
	        }
	    }

        #endregion inheritDoc Getters

        public bool MaySomethingHappen()
        {
            return CanSomethingHappen;
        }

        /// <summary>
        /// Waits for the base load to finish before wiring handlers and helpers. The damager is
        /// created first because the processor takes it in its constructor. Matching starts at
        /// once. The pre-win controller is initialised only when pre-win is enabled.
        /// </summary>
        protected override IEnumerator onLoadLvl(LvlModel lvl)
	    {
			yield return base.onLoadLvl(lvl);

            shuffleInputController.startSelectionEventHandler += onStartSelectionEvent;
			shuffleInputController.finishSelectionEventHandler += onFinishSelectionEvent;
			shuffleInputController.cancelSelectionEventHandler += onCancelSelectionEvent;
            shuffleInputController.doubleTapUsedEvent += onDoubleTapUsedEvent;
	        
			shuffleTweenController = ShuffleTweenController.Instance;

			blockChainDamager = new BlockChainDamager(this);
			matchesProcessor = new MatchesProcessor(autoMatchingDelay, this, blockChainDamager);
			matchesProcessor.StartMatching();
	        
			if (IsPreWinEnabled)
			{
				preWinController.Init();
			} 
			cellPositionMoveHintManager = SceneComponentProvider.GetComponent(typeof(InGame.CellPositionMoveHintManager)) as InGame.CellPositionMoveHintManager;

	        CurrentGameResultChangeEventHandler += OnGameResultChange;
	    }

	    /// <summary>
	    /// Hides the current hint while showHints is still true, because HideHint does nothing once
	    /// it is false.
	    /// </summary>
	    private void OnGameResultChange (GameResult prevState, GameResult currentState)
	    {
	        if (currentState == GameResult.preWin ||
	            currentState == GameResult.loss)
	        {
	            cellPositionMoveHintManager.HideHint();
	            showHints = false;
	        }
	    }

        public virtual void ApplyLevelBoosts()
        {
            for (int i = 0; i < _levelBoosts.Count; i++)
            {
                int count = _levelBoosts[i].skill.ResourceUserData.Value;

                if (count < 0)
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// Removes exactly the five handlers that onLoadLvl added, after the base unload.
        /// </summary>
        protected override void onUnloadLvl()
        {
            base.onUnloadLvl();
            shuffleInputController.startSelectionEventHandler -= onStartSelectionEvent;
            shuffleInputController.finishSelectionEventHandler -= onFinishSelectionEvent;
            shuffleInputController.cancelSelectionEventHandler -= onCancelSelectionEvent;
            shuffleInputController.doubleTapUsedEvent -= onDoubleTapUsedEvent;
            CurrentGameResultChangeEventHandler -= OnGameResultChange;
        }

        /// <summary>
        /// A double tap is reported as a completed grid modification without any swap taking place.
        /// </summary>
        private void onDoubleTapUsedEvent()
        {
            onCompleteGridModification();
        }

        private void onStartSelectionEvent(CellPosition firstCell)
	    {
	        selectFirstCell(firstCell); 
	    }

		private void onCancelSelectionEvent(CellPosition firstCell, CellPosition secondCell)
		{
			deselectFirstAndSecondCells(firstCell, secondCell);
		}

		/// <summary>
		/// The first cell must hold a block, while the second may be empty. Rejected selections are
		/// deselected and return before input is locked.
		/// </summary>
		private void onFinishSelectionEvent(CellPosition firstCell, CellPosition secondCell)
	    {
			if (null == firstCell || 
				null == firstCell.cell || 
				null == firstCell.cell.block ||
				null == secondCell ||
				null == secondCell.cell ||
				null == GridInputController)
			{
				deselectFirstAndSecondCells(firstCell, secondCell);
				return;
			}
            // For an empty target cell, walks back along the chain of previous gravity positions
            // and refuses the swap if any block there is collapsing.
            if (null == secondCell.cell.block)
			{
				//если пустая клетка - то может смещаться
				CellPosition cp = secondCell.PrevGravityCellPosition;
				while(cp != null)
				{
					if (null != cp.cell
						&& null != cp.cell.block) 
					{
						if (cp.cell.block.isCollapsing) 
						{
							deselectFirstAndSecondCells(firstCell, secondCell);
							return;
						}
					}
					cp = cp.PrevGravityCellPosition;
				}
			}

			// The lock is taken before the coroutine starts. In this file it is released only in
			// cancelShuffle.
			GridInputController.AddLock(this);
			StartCoroutine(processShuffle(firstCell, secondCell));
	    }

	    private void selectFirstCell(CellPosition firstCell)
	    {
	        if (firstCell != null &&
	            firstCell.cell != null &&
	            firstCell.cell.block != null)
	        {
	            firstCell.cell.block.onFocusIn();
	        }
	    }

		/// <summary>
		/// Clears focus and the interaction flag on whichever of the two cells holds a block, and
		/// skips any null position, cell or block.
		/// </summary>
		protected void deselectFirstAndSecondCells(CellPosition firstCell, CellPosition secondCell)
	    {
            if (firstCell != null && 
                firstCell.cell != null && 
                firstCell.cell.block != null)
            {
                firstCell.cell.block.onFocusOut();
                firstCell.cell.block.IsBeingInteractedWith = false;
            }

            if (secondCell != null && 
                secondCell.cell != null && 
                secondCell.cell.block != null)
            {
                secondCell.cell.block.onFocusOut();
                secondCell.cell.block.IsBeingInteractedWith = false;
            }
        }

        /// <summary>
        /// Both delay helpers do nothing before onLoadLvl creates the processor.
        /// </summary>
        public void DelayAutoMatches(float duration)
        => matchesProcessor?.DelayAutoMatches(duration);

        public void DelayAutoMatchesFrames(int frames)
        => matchesProcessor?.DelayAutoMatchesFrames(frames);

        /// <summary>
        /// Delays auto matching and confirms activity for the whole swap window before tweening. A
        /// combo is tried first and takes priority over plain block chains. If neither applies, the
        /// blocks are swapped back.
        /// </summary>
        protected virtual IEnumerator processShuffle(CellPosition firstCell, CellPosition secondCell)
	    {
            matchesProcessor.DelayAutoMatches(delayAutoMatchOnShuffle + shuffleTweenController.shuffleDuration);
			ConfirmActivityFor(delayAutoMatchOnShuffle + shuffleTweenController.shuffleDuration);

			// The second block is flagged only when the target cell holds one, since swapping into
			// an empty cell is allowed.
			firstCell.cell.block.IsBeingInteractedWith = true;
			if (null != secondCell.cell.block)
			{
				secondCell.cell.block.IsBeingInteractedWith = true;
			}
	        yield return StartCoroutine(shuffle(firstCell, secondCell));

			AbstractShuffleCombo combo = shuffleComboFactory.CreateCombos(firstCell, secondCell);
			if (null != combo)
	        {
	            // Waits one frame before announcing the action sequence and starting the combo.
	            yield return null;
                NotifyActionSequenceStart();
                this.isLastUserInterventionContainsCombo = true;
				// The handler unsubscribes itself when the combo reports completion.
				combo.ComboCompleted += onComboActionCompleteEvent;
				combo.Activate(Grid);
				deselectFirstAndSecondCells(firstCell, secondCell);

	            onCompleteGridModification();

				yield break;
	        }
			{
				// The inner braces limit bChains to this attempt.
				List<IShuffleFigure> bChains = blockChainDamager.findBlockChains(firstCell, secondCell);
                if (bChains.Count > 0)
                {
                    yield return null;
                    NotifyActionSequenceStart();
                    this.isLastUserInterventionContainsCombo = false;
                    blockChainDamager.tryDestroyBlockChains(bChains);
					deselectFirstAndSecondCells(firstCell, secondCell);

	                onCompleteGridModification();
					yield break;
                }
			}

			// No combo and no chain formed, so the swap is undone, which also deselects and
			// releases input.
			yield return StartCoroutine(cancelShuffle(firstCell, secondCell));
	    }

	    /// <summary>
	    /// Locks both positions for the tween and tells each block that the swap has started. After
	    /// Grid.shuffleBlocks succeeds, it waits the tween duration and then polls frame by frame.
	    /// Finally it unlocks both positions and notifies whichever blocks now occupy them.
	    /// </summary>
	    protected IEnumerator shuffle(CellPosition firstCell, CellPosition secondCell, bool reverseShuffle = false)
	    {
            HideHint();
			firstCell.IsLock = true;
			secondCell.IsLock = true;

            if (null != firstCell && null != firstCell.cell && null != firstCell.cell.block)
            {
                firstCell.cell.block.OnShuffleStarted();
            }
	        if (null != secondCell && null != secondCell.cell && null != secondCell.cell.block)
	        {
	            secondCell.cell.block.OnShuffleStarted();
	        }

	        if (null == Grid || null == shuffleTweenController)
	        {
	            yield break;
	        }

            if (Grid.shuffleBlocks(firstCell, secondCell, shuffleTweenController.shuffleDuration, reverseShuffle))
            {
                yield return new WaitForSeconds(shuffleTweenController.shuffleDuration);

                SimpleCell c1 = firstCell != null ? firstCell.cell as SimpleCell : null;
                SimpleCell c2 = secondCell != null ? secondCell.cell as SimpleCell : null;
                // Stops watching a cell once both its move and scale tweens are complete, or once
                // its position holds a different cell.
                while (c1 != null || c2 != null)
                {
                    if (c1 != null)
                    {
                        if (firstCell.cell != c1 || (c1.moveTweenCompleted && c1.scaleTweenCompleted))
                        {
                            c1 = null;
                        }
                    }
                    if (c2 != null)
                    {
                        if (secondCell.cell != c2 || (c2.moveTweenCompleted && c2.scaleTweenCompleted))
                        {
                            c2 = null;
                        }
                    }
                    yield return null;
                }
            }
            else
            {
                DebugConsole.Log("Shuffle failed", LogType.Warning);
            }

			firstCell.IsLock = false;
			secondCell.IsLock = false;
            if (null != firstCell && null != firstCell.cell && null != firstCell.cell.block)
            {
                firstCell.cell.block.OnShuffleEnded();
            }
            if (null != secondCell && null != secondCell.cell && null != secondCell.cell.block)
	        {
	            secondCell.cell.block.OnShuffleEnded();
	        }
	    }

	    /// <summary>
	    /// Passes the cells in reverse order with reverseShuffle set. Activity is confirmed only
	    /// for the tween duration, without the extra auto-match delay that forward swaps use.
	    /// </summary>
	    protected IEnumerator cancelShuffle(CellPosition firstCell, CellPosition secondCell)
	    {
			ConfirmActivityFor(shuffleTweenController.shuffleDuration);
			yield return StartCoroutine(shuffle(secondCell, firstCell, true));
			deselectFirstAndSecondCells(firstCell, secondCell);
			GridInputController.ReleaseLock(this);
	    }

	    /// <summary>
	    /// Unsubscribes first so each combo triggers this once. A failed combo leaves the grid
	    /// alone; a successful one calls the parameterless tryDestroyBlockChains.
	    /// </summary>
	    protected void onComboActionCompleteEvent(AbstractShuffleCombo combo, bool success)
	    {
			combo.ComboCompleted -= onComboActionCompleteEvent;

			if (!success)
			{
				return;
			}

			blockChainDamager.tryDestroyBlockChains();
	    }

        /// <summary>
        /// Calls the base first. The _isHintShown flag lets this run only once until the flag is
        /// reset elsewhere. Shows the existing shuffle with the longest chain. directionV stays
        /// false here for every block.
        /// </summary>
        protected override void ShowHint()
        {
            if (!showHints)
            {
                return;
            }
            base.ShowHint();
            if (_isHintShown)
            {
                return;
            }
            _isHintShown = true;

            _shuffleDescription = GetShuffleHint();

            if (_shuffleDescription == null)
            {
                return;
            }
            
            // The HashSet adds source and target to the chain positions, so a position that is
            // already in the chain is marked once.
            foreach (CellPosition position in new HashSet<CellPosition>(_shuffleDescription.ShuffleChain) { _shuffleDescription.TargetCellPosition, _shuffleDescription.SourceCellPosition })
            {
                bool directionV = false;
                int deltaX = 0;
                int deltaY = 0;

                // Source and target each get the offset toward the other. For example, a source at
                // column 2, row 4 and a target at column 3, row 4 give the source (1,0) and the
                // target (-1,0); other chain cells get (0,0).
                if (position == _shuffleDescription.SourceCellPosition)
                {
                    deltaX = _shuffleDescription.TargetCellPosition.currentSectorLocalCol -
                             position.currentSectorLocalCol;
                    deltaY = _shuffleDescription.TargetCellPosition.currentSectorLocalRow -
                             position.currentSectorLocalRow;
                }
                else if (position == _shuffleDescription.TargetCellPosition)
                {
                    deltaX = _shuffleDescription.SourceCellPosition.currentSectorLocalCol -
                             position.currentSectorLocalCol;
                    deltaY = _shuffleDescription.SourceCellPosition.currentSectorLocalRow -
                             position.currentSectorLocalRow;
                }

                if (position.cell != null && position.cell.block != null)
                {
                    position.cell.block.ShowHint(directionV, deltaX, deltaY);
                }
            }
            cellPositionMoveHintManager.ShowHint(_shuffleDescription);
        }

        /*
         * Метод отображает подсказку для конкретной двойки блоков, а не самую выгодную, как ShowHint
         */
        public void ShowConcreteHint(CellPosition cellPos1, CellPosition cellPos2)
        {
            if (!showHints)
            {
                return;
            }

            _isHintShown = true;

            _shuffleDescription = GetConcreteShuffleHint(cellPos1, cellPos2);

            if (_shuffleDescription == null)
            {
                return;
            }
            
            foreach (CellPosition position in new HashSet<CellPosition>(_shuffleDescription.ShuffleChain) { _shuffleDescription.TargetCellPosition, _shuffleDescription.SourceCellPosition })
            {
                // Chain members get directionV true only when the shuffle is not a combo.
                bool directionV = !_shuffleDescription.IsCombo && _shuffleDescription.ShuffleChain.Contains(position);
                int deltaX = 0;
                int deltaY = 0;

                if (position == _shuffleDescription.SourceCellPosition)
                {
                    deltaX = _shuffleDescription.TargetCellPosition.currentSectorLocalCol -
                             position.currentSectorLocalCol;
                    deltaY = _shuffleDescription.TargetCellPosition.currentSectorLocalRow -
                             position.currentSectorLocalRow;
                }
                else if (position == _shuffleDescription.TargetCellPosition)
                {
                    deltaX = _shuffleDescription.SourceCellPosition.currentSectorLocalCol -
                             position.currentSectorLocalCol;
                    deltaY = _shuffleDescription.SourceCellPosition.currentSectorLocalRow -
                             position.currentSectorLocalRow;
                }

                if (position.cell != null && position.cell.block != null)
                {
                    position.cell.block.ShowHint(directionV, deltaX, deltaY);
                }
            }
            cellPositionMoveHintManager.ShowHint(_shuffleDescription);
        }

        /**
         * Get shuffle description for concrete two cells or null
         */
        public ShuffleDescription GetConcreteShuffleHint(CellPosition cellPos1, CellPosition cellPos2)
        {
            if (_shuffleGridData.ExistsShuffles.Count <= 0)
            {
                return null;
            }

            for (int i = _shuffleGridData.ExistsShuffles.Count - 1; i >= 0; i--)
            {
                ShuffleDescription ret = _shuffleGridData.ExistsShuffles[i];
                if (ret.TargetCellPosition == cellPos1 && ret.SourceCellPosition == cellPos2
                    || ret.TargetCellPosition == cellPos2 && ret.SourceCellPosition == cellPos1)
                {
                    return ret;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses a List instead of a HashSet, so a position that is both in the chain and the source
        /// or target gets HideHint twice. Clearing the description afterwards makes a second call
        /// stop at the null check.
        /// </summary>
        public override void HideHint()
        {
            if (!showHints)
            {
                return;
            }
            base.HideHint();
            
            if (_shuffleDescription == null)
            {
                return;
            }
            
            foreach (CellPosition position in new List<CellPosition>(
                _shuffleDescription.ShuffleChain)
                { _shuffleDescription.TargetCellPosition, _shuffleDescription.SourceCellPosition })
            {
                if (position.cell != null && position.cell.block != null)
                {
                    position.cell.block.HideHint();
                }
            }
            cellPositionMoveHintManager.HideHint();
            _shuffleDescription = null;
        }

        /// <summary>
        /// Returns the entry with the longest chain. The strict comparison keeps the earliest of
        /// equals: chain counts 3, 5, 5 pick index 1.
        /// </summary>
        protected ShuffleDescription GetShuffleHint()
        {
            if (_shuffleGridData.ExistsShuffles.Count <= 0)
            {
                return null;
            }

            ShuffleDescription ret = _shuffleGridData.ExistsShuffles[0];

            for (int i = 0; i < _shuffleGridData.ExistsShuffles.Count; i++)
            {
                ShuffleDescription tmp = _shuffleGridData.ExistsShuffles[i];

                if (tmp.ShuffleChain.Count > ret.ShuffleChain.Count)
                {
                    ret = tmp;
                }
            }

            return ret;
        }

        protected override void onStartUserInterventionAwaiting()
        {
            base.onStartUserInterventionAwaiting();
        }
	}
}
