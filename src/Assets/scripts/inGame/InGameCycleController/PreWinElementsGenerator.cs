/*
 * Pre-win step that spends remaining win moves to turn random target cells into generated blocks.
 * After waiting for modals and an idle board, a coroutine repeatedly picks an unlocked cell whose
 * top block's view matches a target model and locks it. It then launches a star from the moves
 * counter toward that cell and deducts moves, pausing by an animation curve between stars. When a
 * star raises its destroyed event, a block from a randomly chosen rule is placed in that cell. The
 * action completes only after generation has stopped and every locked cell has received its block;
 * the locks are then released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.JewelBay.inGame;
using Assets.Scripts.inGame.grid;
using Lean;
using UnityEngine;
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;

namespace Assets.scripts.inGame.InGameCycleController
{
    public class PreWinElementsGenerator: BasePreWinAction
    {
        /// <summary>
        /// Weighted entry for the random rule choice; Probability exposes the probability field
        /// through IRandomStruct, the type handed to RNGesus in GenerateNewBlock.
        /// </summary>
        [Serializable]
        public class PreWinBlocksForGeneration : IRandomStruct
        {
            public BaseBlockGenerationRule generator;
            public float probability;

            public PreWinBlocksForGeneration()
            {
            
            }

            public float Probability { get { return probability; } }
        }
    
    
        [Header("ElementsGenerator"), Tooltip("Кривая таймингов генерации")]
        public AnimationCurve _animationCurve;

        [Tooltip("Количество итераций взрывов после генерации")]
        public int _newExploderIterationCount = 1;

        [Tooltip("Максимальное количество блоков, которое может быть сгенерировано за одну итерацию, перед их взрывом")]
        public int _maxAdditionalBlocksPerIteration = 6;

        [Tooltip("Сколько ходов снимается за генерацию одного элемента")]
        public int movesAmountForSingleSpawn = 1;

        [Tooltip("Откуда полетят \"генераторы\"")]
        public GameObject _movesContainer;

        [Tooltip("Элементы-генераторы")]
        public JBDestroyableBehaviourFactory _scoreStarViewFactory;

        [Tooltip("Парент куда сажать генераторы")]
        public Transform _scoreStarParent;

        [Tooltip("Дополнительные эффекты")]
        public JBDestroyableBehaviourFactory _scoreStarParticleFactory;

        [Tooltip("Капитан очевидность подсказывает здесь некоторую тавтологию")]
        public AbstractBlockSetter _blockSetter;

        [Tooltip("Блоки, которые будут сгенерированы")]
        public PreWinBlocksForGeneration[] _blocksForGeneration;

        [Tooltip("Блоки, которые будут использованы для генерации")]
        public BlockModelProvider[] _targetBlocks;

        /// <summary>
        /// Length of _targetCells and _flyingStars, and the most cells one run can pre-generate.
        /// </summary>
        protected int maxBlocksForCurrentIteration;
        protected CellPosition[] _targetCells;
        protected JBDestroyableBehaviour[] _flyingStars;

        /// <summary>
        /// _preGeneratedBlocksCount counts cells locked and stars launched; _generatedBlocksCount
        /// counts blocks actually placed. Completion needs both counts equal after generation
        /// stops.
        /// </summary>
        protected int _preGeneratedBlocksCount;
        protected int _generatedBlocksCount;

        protected Vector3 _startPos;
        /// <summary>
        /// dx is the curve step per star, with -1 meaning not yet set; cx accumulates it during a
        /// run, for example 1/6, 2/6 and so on when the maximum is 6.
        /// </summary>
        protected float dx = -1;
        protected float cx;

        protected bool isGenerating;

        protected bool IsGenerating
        {
            get
            {
                return isGenerating;
            }
            set
            {
                // Repeated values are ignored, so completion is checked only when the flag
                // actually changes.
                if (isGenerating == value)
                {
                    return;
                }

                isGenerating = value;

                // Covers the case where generation stops after every launched star has already
                // landed, including when no star was launched; otherwise PostGenerationActions
                // completes after the last landing.
                if (!isGenerating &&
                    _preGeneratedBlocksCount == _generatedBlocksCount)
                {
                    GenerationCompleted();
                }
            }
        }

        public override void ModifyMainAction(BasePreWinAction mainPreWinAction)
        {
            if (!(mainPreWinAction is PreWinElementsExploder))
                return;

            PreWinElementsExploder preWinAction = (PreWinElementsExploder)mainPreWinAction;
            // Clears the exploder's empty-pass streak and, when _newExploderIterationCount is
            // positive, sets its iteration budget to that value.
            preWinAction.Rearm(_newExploderIterationCount);
        }

        protected override void StartAction()
        {
            StartCoroutine(GenerateNewElementsFromMoves());
        }

        protected override bool CheckForActionAvailability()
        {
            return ingameCycleController.WinStepCount > 0 &&
                   ingameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.preWin;
        }

        protected override void Init(Action<BasePreWinAction> completionCallback)
        {
            base.Init(completionCallback);

            // For example, with WinStepCount 4 and a limit of 6 this gives 4, and with
            // WinStepCount 10 it gives 6. A limit of 0 or below allows one slot per remaining
            // move.
            if (_maxAdditionalBlocksPerIteration <= 0)
            {
                maxBlocksForCurrentIteration = ingameCycleController.WinStepCount;
            }
            else
            {
                maxBlocksForCurrentIteration = ingameCycleController.WinStepCount <
                                               _maxAdditionalBlocksPerIteration
                    ? ingameCycleController.WinStepCount
                    : _maxAdditionalBlocksPerIteration;
            }

            // The arrays are reused while the size stays the same; their indices match launched
            // stars to target cells.
            if (_targetCells == null || _targetCells.Length != maxBlocksForCurrentIteration)
            {
                _targetCells = new CellPosition[maxBlocksForCurrentIteration];
            }

            if (_flyingStars == null || _flyingStars.Length != maxBlocksForCurrentIteration)
            {
                _flyingStars = new JBDestroyableBehaviour[maxBlocksForCurrentIteration];
            }

            _preGeneratedBlocksCount = 0;
            _generatedBlocksCount = 0;

            // Only the first Init sets dx, so later runs with a different maximum keep the first
            // run's step.
            if (dx == -1)
            {
                dx = 1f / maxBlocksForCurrentIteration;
            }

            cx = 0;

            // Clamped to at least 1, so every spawn costs a move.
            if (movesAmountForSingleSpawn < 1)
            {
                movesAmountForSingleSpawn = 1;
            }

            // Converts the moves container's screen point on its NGUI camera into a world point
            // for the main perspective camera, so stars start over the moves counter.
            _startPos = CameraExtension.ScreenToWorldPointForPerspectiveCamera(
                Camera.main,
                NGUITools.FindCameraForLayer(_movesContainer.layer)
                    .WorldToScreenPoint(_movesContainer.transform.position),
                0);
        }

        protected IEnumerator GenerateNewElementsFromMoves()
        {
            while (_blobManager != null && _blobManager.IsModalOnTop)
            {
                yield return null;
            }

            WaitTillNothingIsHappening(() =>
            {
                StartCoroutine(GenerationCoroutine());
            });
        }

        protected IEnumerator GenerationCoroutine()
        {
            // Uses the override below, which estimates the whole run from the curve and the flight
            // time.
            ConfirmActivity();

            int failedAttempts = 0;
            IsGenerating = true;
            // Stops when moves run out, the per-run maximum is reached, or the game result leaves
            // preWin.
            while (ingameCycleController.WinStepCount > 0 &&
                   _preGeneratedBlocksCount < maxBlocksForCurrentIteration &&
                   ingameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.preWin)
            {
                if (!PreGenerate())
                {
                    failedAttempts++;
                    // Ten failed cell picks in total end the run; after each failure the loop
                    // retries after 0.05 s.
                    if (failedAttempts >= 10)
                    {
                        break;
                    }

                    yield return new WaitForSeconds(.05f);
                    continue;
                }

                FlyStar();
                // Moves can drop below zero when the cost exceeds what remains, for example 1 left
                // with a cost of 2 gives -1, which is clamped to 0.
                ingameCycleController.WinStepCount -= movesAmountForSingleSpawn;
                if (ingameCycleController.WinStepCount < 0)
                {
                    ingameCycleController.WinStepCount = 0;
                }

                _preGeneratedBlocksCount++;

                // The n-th star waits curve(n*dx) seconds; delays of 0.05 s or less become a
                // single frame.
                cx += dx;
                float delay = _animationCurve.Evaluate(cx);
                if (delay > 0.05f)
                {
                    yield return new WaitForSeconds(delay);
                }
                else
                {
                    yield return null;
                }
            }

            // Triggers completion here only if every launched star has already been turned into a
            // block.
            IsGenerating = false;
        }

        protected bool PreGenerate()
        {
            CellPosition cellPosition = GetSomeCellPosition();
            if (cellPosition == null)
            {
                Debug.LogError("No available cell pos");
                return false;
            }

            // The lock keeps later picks off this cell; GenerationCompleted releases it.
            cellPosition.IsLock = true;
            _targetCells[_preGeneratedBlocksCount] = cellPosition;
            return true;
        }

        protected CellPosition GetSomeCellPosition()
        {
            CellPosition cp = null;

			InGameGrid grid = ingameCycleController.Grid;

			// Tries one random cell first, then searches outward from it.
			int colRandom = UnityEngine.Random.Range (0, grid.width);
			int rowRandom = UnityEngine.Random.Range (0, grid.height);

			cp = grid [colRandom, rowRandom];
			if (CheckForCellPositionAvailability (cp)) 
			{
				return cp;
			}

			return GetNextAvailableCellPosition (grid, colRandom, rowRandom);
        }

		/// <summary>
		/// Scans squares of growing offset around (col, row), clipped to the grid edges, and
		/// rechecks inner cells at each size. Offsets run from 1 to the larger grid dimension minus
		/// 1; if none of those squares has an available cell, it returns null.
		/// </summary>
		protected CellPosition GetNextAvailableCellPosition(InGameGrid grid, int col, int row)
		{
			CellPosition cp = null;

			int offset = 1;
			while(offset < (grid.width > grid.height? grid.width : grid.height))
			{
				int colLast = col - offset > 0? col - offset : 0;
				while(colLast <= (col + offset < grid.width? col + offset : grid.width - 1))
				{
					int rowLast = row - offset > 0? row - offset : 0;
					while(rowLast <= (row + offset < grid.height? row + offset : grid.height - 1))
					{	
						cp = grid[colLast, rowLast];
						if (CheckForCellPositionAvailability (cp)) 
						{
							return cp;
						}

						rowLast ++;
					}

					colLast ++;
				}

				offset ++;
			}

			return null;
		}

        protected bool CheckForCellPositionAvailability(CellPosition cp)
        {
            if (cp != null && !cp.IsLock && cp.cell != null && cp.cell.block != null)
            {
                for (int i = 0; i < _targetBlocks.Length; i++)
                {
                    // Matches on the View of the cell's top block model, not its id; only
                    // providers whose Model is a BlockModel can match.
                    if (_targetBlocks[i].Model is BlockModel &&
                        cp.cell.block.blockModel.View == ((BlockModel)_targetBlocks[i].Model).View)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected void FlyStar()
        {
            // The cast requires the factory's prefab to be a JBScoreStarView.
            JBScoreStarView scoreStarView = (JBScoreStarView)_scoreStarViewFactory.CreateBehaviour(_scoreStarParent);
            scoreStarView.transform.position = _startPos;
            // FlyTo takes a Vector2, so only the x and y of the cell position are used.
            scoreStarView.FlyTo(_targetCells[_preGeneratedBlocksCount].transform.position);

            JBScoreStarParticles particles = (JBScoreStarParticles)_scoreStarParticleFactory.CreateBehaviour(_scoreStarParent);
            particles.transform.position = _startPos;

            // Subscribing after FlyTo still comes before the event, which the star raises only
            // after its flight and three more frames.
            scoreStarView.DestroyedEvent += GenerateNewBlock;

            // Stored at the same index as the star's target cell, so GenerateNewBlock can map the
            // star back to its cell.
            _flyingStars[_preGeneratedBlocksCount] = scoreStarView;
        }

        protected void GenerateNewBlock(JBDestroyableBehaviour someStar)
        {
            someStar.DestroyedEvent -= GenerateNewBlock;

            if (someStar == null)
            {
                Debug.LogError("someStar is null!");
                return ;
            }

            int index = -1;
            // Finds which slot this star filled; the same index selects its target cell.
            for (int i = 0; i < _flyingStars.Length; i++)
            {
                if (someStar == _flyingStars[i])
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                Debug.LogError("star not found!");
                return ;
            }

            // The slot is cleared so a pooled star that is spawned again cannot match an old slot.
            _flyingStars[index] = null;

            // Picks a generation rule at random, builds blocks for the target cell's block stack
            // and passes them to the setter for that cell.
            _blockSetter.setBlocks(_blocksForGeneration[RNGesus.GetRandomIndex(_blocksForGeneration)].generator.createBlocks(_targetCells[index].cell.BlockStack), _targetCells[index]);

            PostGenerationActions();
        }

        protected void PostGenerationActions()
        {
            _generatedBlocksCount++;

            if (!IsGenerating &&
                _generatedBlocksCount == _preGeneratedBlocksCount)
            {
                GenerationCompleted();
            }
        }

        protected void GenerationCompleted()
        {
            // Unlocks and clears every target cell so the next run starts empty.
            for (int i = 0; i < _targetCells.Length; i++)
            {
                if (_targetCells[i] != null)
                {
                    _targetCells[i].IsLock = false;
                    _targetCells[i] = null;
                }
            }

            OnActionCompleted();
        }

        /// <summary>
        /// Estimate: the sum of curve(dx*i) for i from 0 to the maximum minus 1, plus the star
        /// flight and 0.2 s for the fade. For example, a maximum of 3 with a constant curve of 0.1
        /// gives 0.3 s plus _flyingDuration plus 0.2 s, plus additionalTime.
        /// </summary>
        protected override void ConfirmActivity(float additionalTime = 0)
        {
            float time = 0;
            for (int i = 0; i < maxBlocksForCurrentIteration; i++)
            {
                time += _animationCurve.Evaluate(dx * i);
            }

            if (_scoreStarViewFactory._destroyableBehaviourPrefab is JBScoreStarView)
            {
                time += ((JBScoreStarView)(_scoreStarViewFactory._destroyableBehaviourPrefab))._flyingDuration;
                time += 0.2f; // на растворение звездочек
            }

            base.ConfirmActivity(time + additionalTime);
        }
    }
}
