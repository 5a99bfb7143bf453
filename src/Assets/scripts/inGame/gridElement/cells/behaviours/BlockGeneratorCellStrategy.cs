/*
 * Runs block generation for a match grid. Init indexes every generator cell, subscribes to cell,
 * block, sector and game-result events, and starts a coroutine. Each frame that coroutine waits
 * until the collapse solver allows generation, checks which generators in the active sector have a
 * free cell to fill, and may first run an adaptivity step. It then spawns one block stack into
 * each valid generator. A stack is taken from the generator's forced queue, then from its normal
 * queue, and otherwise is built layer by layer from generation rules. Those rules are weighed by
 * chance, on-grid minimums and maximums, and win-condition stop limits, using per-model block
 * counts that block create and destroy events invalidate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.inGame;
using Assets.scripts.inGame.AdaptiveGameplay;
using Assets.scripts.inGame.blockGenerator;
using UnityEngine;
using Object = System.Object;

namespace Assets.Scripts.inGame.gridElement.cells.behaviours
{
    /// <summary>
    /// Awake registers the instance with SceneComponentProvider so other scene code can find it by
    /// type. Init must run before the lookup and generation members are used, and Deinit clears the
    /// caches that Init filled.
    /// </summary>
    public class BlockGeneratorCellStrategy : GridElementStrategy
    {
        /// <summary>
        /// Pairs a generator active in the current sector with the position it generates into.
        /// isValidForGeneration is rewritten by every availability check and read by
        /// TryGenerateIntoCurrentGenerators and IsAllGeneratorsHaveQueue.
        /// </summary>
        public class CurrentGeneratorInfo
        {
            public BlockGeneratorCell generator;
            public CellPosition cellPosition;
            public bool isValidForGeneration;

            public CurrentGeneratorInfo(BlockGeneratorCell generator, CellPosition cellPosition)
            {
                this.generator = generator;
                this.cellPosition = cellPosition;
                // Starts false, so a new entry generates nothing until an availability check has
                // marked it.
                isValidForGeneration = false;
            }
        }

        /// <summary>
        /// Once cyclesWithoutPlayer reaches this value, the coroutine skips the adaptivity step and
        /// generates at once until OnFinishStep resets the counter.
        /// </summary>
        private const int TURN_OFF_ADAPTIVITY_AFTER = 6;

        public scripts.inGame.CellFactory blockGeneratorCellFactory;
        public Assets.Scripts.inGame.gridElement.blocks.behaviour.BlockFactoryController blockFactory;
        public AbstractBlockSetter blockSetter;
        /// <summary>
        /// When set, reaching the preWin game result rewrites every generator's rules so that
        /// colored blocks come in equal shares.
        /// </summary>
        public bool generateAllColorsOnPrewin = false;

        /// <summary>
        /// View names resolved through the block model bank in TweakRulesToGenerateAllColors. A
        /// name the bank lacks is skipped, but each color's share is still divided by the full
        /// length of this array.
        /// </summary>
        public string[] coloredViews = new string[]
        {
            "redBlock",
            "blueBlock",
            "greenBlock",
            "yellowBlock",
            "purpleBlock",
            "cyanBlock",
            "blackBlock",
        };

        private CollapseSolver collapseSolver;
        private Assets.Scripts.inGame.grid.InGameGrid grid;
        /// <summary>
        /// Indexed [globalCol, globalRow], column first, and sized to the global grid in Init. It
        /// is null before Init and after Deinit, which GetGeneratorCell checks.
        /// </summary>
        private BlockGeneratorCell[,] generatorsOnGridCache = null;
        private List<BlockGeneratorCell> blockGeneratorsCache = new List<BlockGeneratorCell>();
        private Dictionary<Cell, CellPosition> blockGeneratorsCellPosCache = new Dictionary<Cell, CellPosition>();
        /// <summary>
        /// Per generator, its rules grouped by LayerId. Built lazily by GetBlockGenerationRules and
        /// dropped when the rule ids change or the generator is destroyed.
        /// </summary>
        private Dictionary<Cell, Dictionary<int, List<GenerationRulesModel>>> blockGenerationRulesCache = new Dictionary<Cell, Dictionary<int, List<GenerationRulesModel>>>();
        /// <summary>
        /// Ascending layer ids for the same generator key as blockGenerationRulesCache. Only
        /// GetBlockGenerationRules fills it, so reads by key rely on that method having run first.
        /// </summary>
        private Dictionary<Cell, List<int>> sortedBlockGenRuleLayersCache = new Dictionary<Cell, List<int>>();
        /// <summary>
        /// Keyed by the TargetBlock of each get-some-block win condition. IsStoppedRule looks up a
        /// rule's StopGenerationCondition here, so that field is matched against block model ids.
        /// </summary>
        private Dictionary<int, WinCondition> winConditionsCache = new Dictionary<int, WinCondition>();
        private scripts.inGame.BlockModelBank blockModelBank;
        private scripts.inGame.ModelBank blockGenerationRuleBank;
        /// <summary>
        /// Maps a block model id to the count of matching blocks in the current sector, decorated
        /// layers included. An entry is removed whenever a block of that id is created or
        /// destroyed, so the next lookup recounts.
        /// </summary>
        private Dictionary<int, int> blockCountCache = new Dictionary<int, int>();
        /// <summary>
        /// Generation rounds since the last player step. It scales the adaptivity collapse penalty
        /// and disables adaptivity at TURN_OFF_ADAPTIVITY_AFTER.
        /// </summary>
        private int cyclesWithoutPlayer = 0;
        /// <summary>
        /// Set before the adaptivity call and cleared by OnAdaptivityDecided. The coroutine polls
        /// it for a bounded number of frames.
        /// </summary>
        private bool waitingForAdaptivity = false;

        /// <summary>
        /// Generators serving the active sector. FillCurrentGenerators rebuilds this on a sector
        /// change and when a generator is destroyed.
        /// </summary>
        private List<CurrentGeneratorInfo> currentGenerators = new List<CurrentGeneratorInfo>();
        private Coroutine generationCoroutine = null;

        /// <summary>
        /// Looked up through SceneComponentProvider on every access rather than stored. The as-cast
        /// yields null if the registered component is of another type.
        /// </summary>
        public Assets.scripts.inGame.ModelBankProvider blockModelBankProvider
        {
            get
            {
                return SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider)) as
                    BlockModelBankProvider;
            }
        }

        public Assets.scripts.inGame.ModelBankProvider blockGenerationRuleModelBankProvider
        {
            get
            {
                return SceneComponentProvider.GetComponent(typeof(GenerationRulesModelBankProvider)) as
                    GenerationRulesModelBankProvider;
            }
        }

        /// <summary>
        /// Looked up under the ShuffleInGameCycleController type and returned as the abstract
        /// controller. Init, Deinit and the coroutine each read it afresh.
        /// </summary>
        public Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController inGameCycleController
        {
            get
            {
                return SceneComponentProvider.GetComponent(typeof(
                    Assets.scripts.inGame.InGameCycleController.ShuffleInGameCycleController)) as
                    Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController;
            }
        }

        /// <summary>
        /// Read-only view of the counter of rounds without a player step.
        /// </summary>
        public int CyclesWithoutPlayer
        {
            get { return cyclesWithoutPlayer; }
        }

        /// <summary>
        /// Takes sector-local row and column, converts them to global coordinates and reads the
        /// column-first lookup. Returns null before Init, after Deinit, outside the global bounds,
        /// or where no generator stands.
        /// </summary>
        public BlockGeneratorCell GetGeneratorCell(int r, int c)
        {
            if (generatorsOnGridCache == null)
            {
                return null;
            }

            int cellCol = grid.ConvertToGlobalCol(c);
            int cellRow = grid.ConvertToGlobalRow(r);

            // GetLength(0) is the column count and GetLength(1) the row count, because the array
            // is indexed [col, row].
            if (cellCol < 0 || cellCol >= generatorsOnGridCache.GetLength(0)
                || cellRow < 0 || cellRow >= generatorsOnGridCache.GetLength(1))
            {
                return null;
            }

            return generatorsOnGridCache[cellCol, cellRow];
        }

        /// <summary>
        /// Order matters here: grid and solver are fetched before the lookup is sized, banks are
        /// read before any rule lookup, and the coroutine starts last so it finds the caches
        /// filled.
        /// </summary>
        public override void Init()
        {
            base.Init();
            grid = SceneComponentProvider.GetComponent(typeof (Assets.Scripts.inGame.grid.InGameGrid)) as
                Assets.Scripts.inGame.grid.InGameGrid;
            collapseSolver = SceneComponentProvider.GetComponent(typeof (CollapseSolver)) as CollapseSolver;

            generatorsOnGridCache = new BlockGeneratorCell[grid.globalWidth, grid.globalHeight];
            List<CellPosition> gpls = grid.globalCellPositionList;
            // Every global position holding a generator puts it into the list, the grid lookup and
            // the position map, and subscribes to its destruction. Dictionary.Add throws if the
            // same generator object sits at two positions.
            for (int i = gpls.Count - 1; i >= 0; i--)
            {
                CellPosition pos = gpls[i];
                BlockGeneratorCell gen = pos.generator;
                if (gen != null)
                {
                    blockGeneratorsCache.Add(gen);
                    generatorsOnGridCache[pos.globalCol, pos.globalRow] = gen;
                    blockGeneratorsCellPosCache.Add(gen, pos);
                    gen.DestroyEventHandler += OnBlockGeneratorDestroyEvent;
                }
            }

            blockGeneratorCellFactory.cellCreatedEvent += OnCellCreatedEvent;
            blockFactory.onCreateBlockEvent += OnCreatedBlockEvent;
            // Only WinConditionGetSomeBlock conditions are cached. For a repeated TargetBlock the
            // first condition is kept and later ones are only logged.
            foreach (WinCondition winCondition in inGameCycleController.CurrentWinConditions)
            {
                if (winCondition as WinConditionGetSomeBlock == null)
                {
                    continue;
                }
                scripts.inGame.BlockWinConditionModel winConditionModel =
                    winCondition.winConditionModel as scripts.inGame.BlockWinConditionModel;
                if (!winConditionsCache.ContainsKey(winConditionModel.TargetBlock))
                {
                    winConditionsCache.Add(winConditionModel.TargetBlock, winCondition);
                }
                else
                {
                    Debug.LogWarning(String.Format("bad win condition id {0}", winCondition.winConditionModel.Id));
                }
            }

            blockModelBank = blockModelBankProvider.modelBank as scripts.inGame.BlockModelBank;
            blockGenerationRuleBank = blockGenerationRuleModelBankProvider.modelBank;

            // Subscribed before the direct sector call below, so any later sector switch also
            // reaches the handler.
            inGameCycleController.CurrentGameResultChangeEventHandler += OnInGameResultChanged;
            grid.GridSectorChanged += OnGridSectorChanged;
            // The GridSectorChanged event will not fire for a sector that is already active, so
            // the current generators and queues are built here directly.
            if (grid.currentSector != null)
            {
                OnGridSectorChanged();
            }

            generationCoroutine = StartCoroutine(GenerationCoroutine());
        }

        /// <summary>
        /// Reverses Init: stops generation, unsubscribes from the factories, generators and cycle
        /// controller, empties every cache, and nulls the banks and grid lookup. Lookups then
        /// return null or false until Init runs again.
        /// </summary>
        public override void Deinit()
        {
            base.Deinit();
            // Stops the coroutine started in Init.
            if (generationCoroutine != null)
            {
                StopCoroutine(generationCoroutine);
                generationCoroutine = null;
            }
            blockGeneratorCellFactory.cellCreatedEvent -= OnCellCreatedEvent;
            // Generators are unsubscribed while the list still holds them; it is cleared only
            // afterwards.
            blockGeneratorsCache.ForEach((BlockGeneratorCell blockGenerator) =>
            {
                blockGenerator.DestroyEventHandler -= OnBlockGeneratorDestroyEvent;
            });
            blockFactory.onCreateBlockEvent -= OnCreatedBlockEvent;
            inGameCycleController.CurrentGameResultChangeEventHandler -= OnInGameResultChanged;

            blockGeneratorsCache.Clear();
            blockGeneratorsCellPosCache.Clear();
            winConditionsCache.Clear();
            blockCountCache.Clear();
            blockGenerationRulesCache.Clear();
            sortedBlockGenRuleLayersCache.Clear();
            blockModelBank = null;
            blockGenerationRuleBank = null;
            generatorsOnGridCache = null;
            grid.GridSectorChanged -= OnGridSectorChanged;
        }

        /// <summary>
        /// Reacts only to a switch into preWin while generateAllColorsOnPrewin is set. Every other
        /// result change is ignored.
        /// </summary>
        private void OnInGameResultChanged(Assets.scripts.inGame.InGameCycleController.
            AbstractInGameCycleController.GameResult prevResult,
            Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.GameResult curResult)
        {
            if (curResult == scripts.inGame.InGameCycleController.AbstractInGameCycleController.GameResult.preWin
                && generateAllColorsOnPrewin)
            {
                TweakRulesToGenerateAllColors();
            }
        }

        /// <summary>
        /// Rewrites each generator's rule ids, then drops its grouped rules so the next
        /// GetBlockGenerationRules call regroups from the new ids.
        /// </summary>
        private void TweakRulesToGenerateAllColors()
        {
            foreach (BlockGeneratorCell blockGenerator in blockGeneratorsCache)
            {
                TweakRulesToGenerateAllColors(blockGenerator);
                if (blockGenerationRulesCache.ContainsKey(blockGenerator))
                {
                    blockGenerationRulesCache.Remove(blockGenerator);
                }
            }
        }

        /// <summary>
        /// First sums the Chance of every rule that holds at least one basic-colored block. It then
        /// adds one single-block rule per color view found in the bank, each with that sum divided
        /// by the view count. Rules with no colored block keep their ids. For example, colored
        /// rules of chance 0.3 and 0.4 give 0.7, and each of the seven colors gets 0.1. The
        /// generator's id list is replaced by the new color rules followed by the kept rules.
        /// </summary>
        private void TweakRulesToGenerateAllColors(BlockGeneratorCell cell)
        {
            // Goes through the cache so the grouping reflects the ids as they stand before the
            // rewrite.
            var rules = GetBlockGenerationRules(cell);
            float coloredChance = 0f;
            foreach (var layerItem in rules)
            {
                foreach (var ruleItem in layerItem.Value)
                {
                    foreach (var blockId in ruleItem.Blocks)
                    {
                        var model = blockModelBank.getModelById(blockId) as scripts.inGame.BlockModel;
                        if (model.IsBasicColored())
                        {
                            coloredChance += ruleItem.Chance;
                            // The break counts a rule's chance once, even when it lists several
                            // colored blocks.
                            break;
                        }
                    }
                }
            }

            var resultRules = new List<int>();

            foreach (var viewName in coloredViews)
            {
                var model = blockModelBank.GetModelByView(viewName);
                if (model == null)
                {
                    continue;
                }

                var r = new GenerationRulesModel();
                // Each new rule sits on layer 1. MaxOnGrid and MinOnGrid of -1 turn off the limit
                // checks, which require MaxOnGrid > 0. StopGenerationCondition -1 matches no
                // cached win condition unless a condition targets block id -1.
                r.LayerId = 1;
                r.MaxOnGrid = -1;
                r.MinOnGrid = -1;
                r.StopGenerationCondition = -1;
                r.Blocks = new List<int>();
                r.Blocks.Add(model.Id);
                r.StopGenerationCondition = -1;
                r.Chance = coloredChance / coloredViews.Length;

                // The id returned by AddModel is the one the generator's rule list refers to from
                // now on.
                var ruleId = blockGenerationRuleBank.AddModel(r);
                resultRules.Add(ruleId);
            }

            // Second pass keeps the ids of rules without any basic-colored block, along with their
            // original layers.
            foreach (var layerItem in rules)
            {
                foreach (var ruleItem in layerItem.Value)
                {
                    var hasColored = false;
                    foreach (var blockId in ruleItem.Blocks)
                    {
                        var model = blockModelBank.getModelById(blockId) as scripts.inGame.BlockModel;
                        if (model.IsBasicColored())
                        {
                            hasColored = true;
                            break;
                        }
                    }
                    if (hasColored)
                    {
                        continue;
                    }

                    resultRules.Add(ruleItem.Id);
                }
            }

            // Both caches are dropped so the next lookup regroups the new id list and sorts its
            // layers again.
            if (blockGenerationRulesCache.ContainsKey(cell))
            {
                blockGenerationRulesCache.Remove(cell);
            }
            if (sortedBlockGenRuleLayersCache.ContainsKey(cell))
            {
                sortedBlockGenRuleLayersCache.Remove(cell);
            }
            cell.blockGenerationRulesIds = resultRules;
        }

        /// <summary>
        /// Returns null for a null position, before Init, or when FillRelevantGenerators gave the
        /// position no relevantGenerator.
        /// </summary>
        public List<scripts.inGame.BlockModel> GetPossibleBlockModels(CellPosition dstCellpos)
        {
            if (dstCellpos == null || grid == null)
            {
                return null;
            }
            BlockGeneratorCell gen = dstCellpos.relevantGenerator;
            if (gen != null)
            {
                return GetPossibleBlockModels(gen, dstCellpos);
            }
            return null;
        }

        /// <summary>
        /// Lists the models for every block id in every rule on every layer, whatever their chance
        /// or limits. Duplicates are kept, ids missing from the bank are skipped, and the result is
        /// null when the rules hold no ids at all.
        /// </summary>
        private List<scripts.inGame.BlockModel> GetPossibleBlockModels(BlockGeneratorCell generator, CellPosition dstCellpos)
        {
            List<int> compositeStackIds = GetPossibleBlockModelIds(generator);
            if (compositeStackIds.Count <= 0)
            {
                return null;
            }

            List<scripts.inGame.BlockModel> resultModels = new List<scripts.inGame.BlockModel>();
            foreach (int id in compositeStackIds)
            {
                scripts.inGame.BlockModel m = blockModelBank.getModelById(id) as scripts.inGame.BlockModel;
                if (m != null)
                {
                    resultModels.Add(m);
                }
            }

            return resultModels;
        }

        /// <summary>
        /// Uses the same check the coroutine uses, picked by the solver's fly-through mode. As a
        /// side effect it rewrites isValidForGeneration on every current generator.
        /// </summary>
        public bool CanSmthBeGenerated()
        {
            if (collapseSolver.flyThroughBlockers)
            {
                return CheckGenerationAvailabilityFallThrough();
            }
            else
            {
                return CheckGenerationAvailabilityLinear();
            }
        }

        /// <summary>
        /// Multi-source search from all generator cells that gives each reachable cell the
        /// generator with the cheapest path. Straight falls and teleports cost 0 and go to the
        /// front of the queue; diagonal slides cost 1 and go to the back. For example, the cell
        /// below generator A gets cost 0 and owner A. A cell that generator B reaches only by a
        /// slide gets cost 1 and owner B, unless some generator reaches it at cost 0. Because the
        /// comparisons are strict, equal costs keep the owner written first.
        /// </summary>
        public void FillRelevantGenerators(Assets.Scripts.inGame.grid.InGameGrid grid)
        {
            bool[,] visited = new bool[grid.globalWidth, grid.globalHeight];
            int[,] searchMap = new int[grid.globalWidth, grid.globalHeight];
            List<CellPosition> searchQueue = new List<CellPosition>();

            // Every cost starts at int.MaxValue so the first real path to a cell always improves
            // it.
            for (int c = grid.globalWidth - 1; c >= 0; c--)
            {
                for (int r = grid.globalHeight - 1; r >= 0; r--)
                {
                    visited[c, r] = false;
                    searchMap[c, r] = int.MaxValue;
                }
            }

            // Each generator's own cell is a source at cost 0 and is owned by that generator.
            for (int i = blockGeneratorsCache.Count - 1; i >= 0; i--)
            {
                CellPosition pos = blockGeneratorsCellPosCache[blockGeneratorsCache[i]];
                pos.relevantGenerator = blockGeneratorsCache[i];
                IntVector2 offset = new IntVector2(0, 0);
                searchQueue.Add(pos);
                searchMap[pos.globalCol, pos.globalRow] = 0;
            }

            while (searchQueue.Count > 0)
            {
                // Taking from the front while cost-0 moves are inserted at the front and cost-1
                // moves appended keeps cheaper cells ahead of dearer ones.
                CellPosition curPos = searchQueue[0];
                searchQueue.RemoveAt(0);
                visited[curPos.globalCol, curPos.globalRow] = true;

                CellPosition potentialDst;
                // A teleport entrance hands its owner and cost to the exit. When the exit
                // improves, the continue skips the diagonal slides from the entrance.
                if (curPos.teleportIn != null)
                {
                    potentialDst = curPos.teleportIn.outCellPos;
                    if (searchMap[potentialDst.globalCol, potentialDst.globalRow]
                        > searchMap[curPos.globalCol, curPos.globalRow])
                    {
                        searchMap[potentialDst.globalCol, potentialDst.globalRow]
                            = searchMap[curPos.globalCol, curPos.globalRow];
                        potentialDst.relevantGenerator = curPos.relevantGenerator;
                        searchQueue.Insert(0, potentialDst);        // to the top of queue
                        continue;
                    }
                }
                else
                {
                    // A negative fallDir means no gravity, so nothing spreads from this cell.
                    if (curPos.fallDir < 0)
                    {
                        continue;
                    }

                    potentialDst = grid.GlobalGetCellPositionForced(
                                curPos.globalCol + Assets.Scripts.inGame.grid.InGameGrid.gravityToFallDir[curPos.fallDir].x,
                                curPos.globalRow + Assets.Scripts.inGame.grid.InGameGrid.gravityToFallDir[curPos.fallDir].y);
                    if (searchMap[potentialDst.globalCol, potentialDst.globalRow]
                        > searchMap[curPos.globalCol, curPos.globalRow])
                    {
                        searchMap[potentialDst.globalCol, potentialDst.globalRow]
                            = searchMap[curPos.globalCol, curPos.globalRow];
                        potentialDst.relevantGenerator = curPos.relevantGenerator;
                        searchQueue.Insert(0, potentialDst);        // to the top of queue
                    }
                }

                if (curPos.fallDir < 0)
                {
                    continue;
                }
                // The two diagonal neighbours for a fall direction sit at indices fallDir*2 and
                // fallDir*2+1. For example, fallDir 1 uses entries 2 and 3, and each slide costs
                // one more than the current cell.
                potentialDst = grid.GlobalGetCellPositionForced(
                            curPos.globalCol + Assets.Scripts.inGame.grid.InGameGrid.gravityToDiagonalFallDir[curPos.fallDir * 2].x,
                            curPos.globalRow + Assets.Scripts.inGame.grid.InGameGrid.gravityToDiagonalFallDir[curPos.fallDir * 2].y);
                if (potentialDst != null && searchMap[potentialDst.globalCol, potentialDst.globalRow]
                    > searchMap[curPos.globalCol, curPos.globalRow] + 1)
                {
                    searchMap[potentialDst.globalCol, potentialDst.globalRow]
                        = searchMap[curPos.globalCol, curPos.globalRow] + 1;
                    potentialDst.relevantGenerator = curPos.relevantGenerator;
                    searchQueue.Add(potentialDst);              // to the end of the queue
                }

                potentialDst = grid.GlobalGetCellPositionForced(
                            curPos.globalCol + Assets.Scripts.inGame.grid.InGameGrid.gravityToDiagonalFallDir[curPos.fallDir * 2 + 1].x,
                            curPos.globalRow + Assets.Scripts.inGame.grid.InGameGrid.gravityToDiagonalFallDir[curPos.fallDir * 2 + 1].y);
                if (potentialDst != null && searchMap[potentialDst.globalCol, potentialDst.globalRow]
                    > searchMap[curPos.globalCol, curPos.globalRow] + 1)
                {
                    searchMap[potentialDst.globalCol, potentialDst.globalRow]
                        = searchMap[curPos.globalCol, curPos.globalRow] + 1;
                    potentialDst.relevantGenerator = curPos.relevantGenerator;
                    searchQueue.Add(potentialDst);              // to the end of the queue
                }
            }
        }

        /// <summary>
        /// True when the rule bank returns a rule for this model. False before Init or after
        /// Deinit, when the bank reference is null.
        /// </summary>
        public bool CanBlockBeGenerated(scripts.inGame.BlockModel blockModel)
        {
            if(blockGenerationRuleBank == null)
            {
                return false;
            }
            return blockGenerationRuleBank.getModelFromBank(blockModel) != null;
        }

        /// <summary>
        /// Waits for the grid build, sets up adaptivity and the player-step hook once, then runs
        /// one generation round per frame for as long as the coroutine lives.
        /// </summary>
        private IEnumerator GenerationCoroutine()
        {
            while (!grid.isBuildComplete)
            {
                yield return null;
            }

            // These subscriptions are made once per coroutine start, after the grid is built.
            Adaptivity adapt = new Adaptivity(inGameCycleController, true);
            adapt.DidMagicEvent += OnAdaptivityDecided;
            inGameCycleController.FinishStepEvent += OnFinishStep;
            IUserProfileController userProfile = ComponentProvider.GetProviderComponent(typeof(IUserProfileController)) as IUserProfileController;

            cyclesWithoutPlayer = 0;

            while (true)
            {
                // Polled each frame, so nothing is checked or generated while the solver disallows
                // generation.
                while (!collapseSolver.CanGenerate)
                {
                    yield return null;
                }

                // The availability check also marks which current generators are valid, and
                // TryGenerateIntoCurrentGenerators relies on those marks.
                bool willGenerate = false;
                if (collapseSolver.flyThroughBlockers)
                {
                    willGenerate = CheckGenerationAvailabilityFallThrough();
                }
                else
                {
                    willGenerate = CheckGenerationAvailabilityLinear();
                }

                if (willGenerate)
                {
                    float karma = 0f;
                    if(userProfile != null && userProfile.UserProfile != null)
                    {
                        karma = userProfile.UserProfile.currentKarma;
                    }
                    // Adaptivity runs only while fewer than TURN_OFF_ADAPTIVITY_AFTER rounds have
                    // passed without a player step and some valid generator has an empty normal
                    // queue. The penalty grows 0.04 per round; three rounds gives 0.12.
                    if (cyclesWithoutPlayer < TURN_OFF_ADAPTIVITY_AFTER && !IsAllGeneratorsHaveQueue())
                    {
                        waitingForAdaptivity = true;
                        adapt.AdditionalCollapsePenalty = cyclesWithoutPlayer * 0.04f;
                        yield return adapt.DoMagic(karma);

                        // Counted after the DoMagic yield, so the next round, if no player step
                        // happens, raises the penalty.
                        cyclesWithoutPlayer++;

                        // Waits for DidMagicEvent but gives up after 30 frames, so a missing
                        // callback cannot stall generation.
                        int framesWaiting = 0;
                        while (waitingForAdaptivity)    // waiting for a coroutine
                        {
                            framesWaiting++;
                            if (framesWaiting > 30)
                            {
                                break;
                            }
                            yield return null;
                        }
                    }
                    // Runs whether adaptivity answered, timed out or was skipped.
                    TryGenerateIntoCurrentGenerators();
                }

                // One frame passes between rounds even when nothing was generated.
                yield return null;
            }
        }

        /// <summary>
        /// Any player step resets the counter, which turns adaptivity back on and zeroes its extra
        /// penalty.
        /// </summary>
        private void OnFinishStep(scripts.inGame.InGameCycleController.AbstractInGameCycleController.UserIntervention obj)
        {
            cyclesWithoutPlayer = 0;
        }

        /// <summary>
        /// Only valid generators count, and only their normal queue is checked, not the forced one.
        /// With no valid generators the result is true, which skips adaptivity.
        /// </summary>
        private bool IsAllGeneratorsHaveQueue()
        {
            for (int i = currentGenerators.Count - 1; i >= 0; i--)
            {
                if (currentGenerators[i].isValidForGeneration && currentGenerators[i].generator.GenerationBlockQueue.Count == 0)
                {
                    return false;
                }
            }
            return true;
        }

        private void OnAdaptivityDecided(Adaptivity sender)
        {
            waitingForAdaptivity = false;
        }

        /// <summary>
        /// Generates into each valid generator's position, then hands the block now sitting in that
        /// cell to the solver so it falls.
        /// </summary>
        private void TryGenerateIntoCurrentGenerators()
        {
            // Unity's equality reports a destroyed component as null, so a round reaching this
            // after destruction does nothing.
            if (this == null || collapseSolver == null)
            {
                return;
            }

            for (int i = currentGenerators.Count - 1; i >= 0; i--)
            {
                if (currentGenerators[i] == null || !currentGenerators[i].isValidForGeneration
                    || currentGenerators[i].cellPosition == null || currentGenerators[i].cellPosition.cell == null)
                {
                    continue;
                }

                GenerateBlock(currentGenerators[i].generator, currentGenerators[i].cellPosition);
                // Reads the cell after generation instead of GenerateBlock's return value. When
                // nothing was placed, no falling is applied.
                Block generatedBlock = currentGenerators[i].cellPosition.cell.block;
                if (generatedBlock != null)
                {
                    collapseSolver.ApplyFallingToGenerated(generatedBlock, currentGenerators[i].cellPosition);
                }
            }
        }

        /// <summary>
        /// For each generator, follows gravity from its own cell. It is valid when it reaches a
        /// cell the solver accepts whose upstream neighbour is missing, empty or outside the active
        /// sector. The walk goes on past ignored positions, stops at a null position or the first
        /// other cell, and leaves the grid bounds.
        /// </summary>
        private bool CheckGenerationAvailabilityLinear()
        {
            bool wereAvailableToGenerate = false;
            for (int i = currentGenerators.Count - 1; i >= 0; i--)
            {
                // Cleared first so a generator whose walk fails stays invalid this round.
                currentGenerators[i].isValidForGeneration = false;
                IntVector2 curOffset = null;
                curOffset = new IntVector2(currentGenerators[i].cellPosition.currentSectorLocalCol,
                    currentGenerators[i].cellPosition.currentSectorLocalRow);
                // Bounds come from the sector's width and height, because the walk uses
                // sector-local coordinates.
                while (curOffset.x >= 0 && curOffset.x < grid.width
                    && curOffset.y >= 0 && curOffset.y < grid.height)
                {
                    CellPosition cellAtArrival = grid.GetCellPositionForced(curOffset.x, curOffset.y);

                    if (collapseSolver.ValidateDstCellPos(cellAtArrival))
                    {
                        if (cellAtArrival.PrevGravityCellPosition == null       // highest or outside grid pos
                            || cellAtArrival.PrevGravityCellPosition.cell == null
                            || !cellAtArrival.PrevGravityCellPosition.isInActiveSector)
                        {
                            currentGenerators[i].isValidForGeneration = true;
                            wereAvailableToGenerate = true;
                            break;
                        }
                    }

                    // Ignored positions let the walk continue along gravity; any other position
                    // that did not qualify ends it.
                    if (cellAtArrival != null && cellAtArrival.isIgnored)
                    {

                    }
                    else
                    {
                        break;
                    }
                    // Each step follows the gravity direction of the position just checked, so the
                    // walk can bend.
                    curOffset += Assets.Scripts.inGame.grid.InGameGrid.gravityToFallDir[cellAtArrival.gravityDir];
                }
            }

            return wereAvailableToGenerate;
        }


        /// <summary>
        /// Scans the generator's column from its own row toward row 0, whatever the gravity
        /// direction. Null, ignored, locked and cell-less positions are passed over, and so are
        /// static blocks. The first empty cell makes the generator valid, and the first dynamic
        /// block makes it invalid. For example, a generator at row 5 with a static block at 4 and
        /// an empty cell at 3 is valid.
        /// </summary>
        private bool CheckGenerationAvailabilityFallThrough()
        {
            bool wereAvailableToGenerate = false;
            for (int i = currentGenerators.Count - 1; i >= 0; i--)
            {
                currentGenerators[i].isValidForGeneration = false;
                int curRow = currentGenerators[i].cellPosition.currentSectorLocalRow;
                while (curRow >= 0)
                {
                    CellPosition cellAtArrival = grid[currentGenerators[i].cellPosition.currentSectorLocalCol, curRow];
                    if (cellAtArrival != null && !cellAtArrival.isIgnored
                        && !cellAtArrival.IsLock && cellAtArrival.cell != null)
                    {
                        if (cellAtArrival.cell.block == null)
                        {
                            currentGenerators[i].isValidForGeneration = true;
                            wereAvailableToGenerate = true;
                            break;
                        }
                        else if (cellAtArrival.cell.block.dynamic)
                        {
                            currentGenerators[i].isValidForGeneration = false;
                            break;
                        }
                    }
                    curRow--;
                }
            }
            return wereAvailableToGenerate;
        }

        /// <summary>
        /// Adds the new generator to the list and subscribes to its destruction. The direct cast
        /// throws InvalidCastException if any other cell type is reported.
        /// </summary>
        private void OnCellCreatedEvent(Cell createdCell)
        {
            blockGeneratorsCache.Add((BlockGeneratorCell)createdCell);
            createdCell.DestroyEventHandler += OnBlockGeneratorDestroyEvent;
            DebugConsole.Log("FIXME: OnGeneratorCellCreated", LogType.Error, true);
        }

        /// <summary>
        /// Removes the generator from the list and from every keyed cache; Remove on a missing key
        /// does nothing. The first grid slot holding it is cleared, the current generators are
        /// rebuilt, and the scan stops.
        /// </summary>
        private void OnBlockGeneratorDestroyEvent(Cell sender)
        {
            sender.DestroyEventHandler -= OnBlockGeneratorDestroyEvent;
            blockGeneratorsCache.Remove((BlockGeneratorCell)sender);
            blockGeneratorsCellPosCache.Remove(sender);
            blockGenerationRulesCache.Remove(sender);
            sortedBlockGenRuleLayersCache.Remove(sender);

            for (int i = 0; i < generatorsOnGridCache.GetLength(0); i++)
            {
                bool currentColumnHasGenerator = false;
                for (int j = 0; j < generatorsOnGridCache.GetLength(1); j++)
                {
                    if (generatorsOnGridCache[i, j] == sender)
                    {
                        generatorsOnGridCache[i, j] = null;
                        currentColumnHasGenerator = true;
                        FillCurrentGenerators();
                        break;
                    }
                }

                if (currentColumnHasGenerator)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the stack of ids, creates one block per id through the factory in list order, and
        /// passes the whole stack to the setter for the destination. Ids missing from the bank are
        /// logged and skipped. The result is null when the stack of ids is empty.
        /// </summary>
        private List<Block> GenerateBlock(BlockGeneratorCell generator, CellPosition dstCellPos)
        {
            List<int> compositeStackIds = CompositeBlockModelStack(generator, blockCountCache);
            if (compositeStackIds.Count <= 0)
            {
                return null;
            }

            List<Block> currentStack = new List<Block>();
            for (int i = 0; i < compositeStackIds.Count; i++)
            {
                int id = compositeStackIds[i];
                scripts.inGame.BlockModel m =
                    blockModelBank.getModelById(id) as scripts.inGame.BlockModel;
                if (m == null)
                {
                    Debug.LogException(
                        new Exception(String.Format(
                            "Block model with id " + id + " doesn't exists in block model bank")));
                    continue;
                }
                Block block = blockFactory.createBlock(m);
                currentStack.Add(block);
            }
            blockSetter.setBlocks(currentStack, dstCellPos);

            return currentStack;
        }

        /// <summary>
        /// On a miss, groups the generator's rule ids by LayerId and records the sorted layers. For
        /// example, rules on layers 2, 1 and 2 give {1:[b], 2:[a, c]} with sorted layers [1, 2]. A
        /// hit returns the cached grouping.
        /// </summary>
        private Dictionary<int, List<GenerationRulesModel>> GetBlockGenerationRules(BlockGeneratorCell blockGenerationCell)
        {
            Dictionary<int, List<GenerationRulesModel>> rulesDictionary;
            if (!blockGenerationRulesCache.TryGetValue(blockGenerationCell, out rulesDictionary))
            {
                rulesDictionary = new Dictionary<int, List<GenerationRulesModel>>();
                foreach (var blockGenerationRuleId in blockGenerationCell.blockGenerationRulesIds)
                {
                    GenerationRulesModel rulesModel =
                        blockGenerationRuleBank.getModelById(blockGenerationRuleId) as GenerationRulesModel;
                    if (rulesDictionary.ContainsKey(rulesModel.LayerId))
                    {
                        rulesDictionary[rulesModel.LayerId].Add(rulesModel);
                    }
                    else
                    {
                        rulesDictionary.Add(rulesModel.LayerId, new List<GenerationRulesModel>() { rulesModel });
                    }
                }
                // Both caches are filled only in this branch, so they always gain their entries
                // together.
                blockGenerationRulesCache.Add(blockGenerationCell, rulesDictionary);

                List<int> sortedLayers = new List<int>();
                foreach(int layer in rulesDictionary.Keys)
                {
                    sortedLayers.Add(layer);
                }
                sortedLayers.Sort();
                sortedBlockGenRuleLayersCache.Add(blockGenerationCell, sortedLayers);
            }
            return rulesDictionary;
        }

        /// <summary>
        /// The forced queue is used before the normal queue, and both are used before the rules;
        /// each Dequeue consumes one whole stack. On the rule path, each layer in ascending order
        /// picks at most one rule. That rule's blocks are appended, and its compatibility mask
        /// filters the next layer.
        /// </summary>
        private List<int> CompositeBlockModelStack(BlockGeneratorCell blockGeneratorCell, Dictionary<int, int> blockCountCache)
        {
            List<int> currentStack = null;
            if (blockGeneratorCell.ForcedGenerationBlockQueue.Count > 0)
            {
                currentStack = blockGeneratorCell.ForcedGenerationBlockQueue.Dequeue();

                if (currentStack.Contains(-1))
                {
                    Debug.LogError("hui");
                }
            }
            else if (blockGeneratorCell.GenerationBlockQueue.Count > 0)
            {
                currentStack = blockGeneratorCell.GenerationBlockQueue.Dequeue();
                if (currentStack.Contains(-1))
                {
                    Debug.LogError("hui");
                }
            }
            else
            {
                currentStack = new List<int>();
                var rulesDictionary = GetBlockGenerationRules(blockGeneratorCell);

                var sortedLayers = sortedBlockGenRuleLayersCache[blockGeneratorCell];
                // A mask of -1 applies no filter, because filtering needs a mask above 0.
                int lastBlockCompatibilityMask = -1;

                for (int i = 0; i < sortedLayers.Count; i++)
                {
                    var layerId = sortedLayers[i];

                    // Copied into a fresh list because selectGenerationRuleOnLayer removes entries
                    // in place, which would otherwise change the cached layer list.
                    var rulesOnCurrentLayer = new List<GenerationRulesModel>();
                    for (var j = 0; j < rulesDictionary[layerId].Count; j++)
                    {
                        GenerationRulesModel currentRules = rulesDictionary[layerId][j];
                        rulesOnCurrentLayer.Add(currentRules);
                    }

                    GenerationRulesModel generationRules =
                        selectGenerationRuleOnLayer(rulesOnCurrentLayer, lastBlockCompatibilityMask, blockCountCache);
                    if (generationRules != null)
                    {
                        currentStack.AddRange(generationRules.Blocks);
                        // The mask comes from the last rule picked. A layer that picks nothing
                        // leaves the previous mask in force.
                        lastBlockCompatibilityMask = generationRules.BlockCompatibilityMask;
                    }
                }
                if (currentStack.Contains(-1))
                {
                    Debug.LogError("hui");
                }
            }

            return currentStack;
        }

        /// <summary>
        /// Collects the block ids of every rule on every layer in ascending layer order, with no
        /// chance or limit applied.
        /// </summary>
        private List<int> GetPossibleBlockModelIds(BlockGeneratorCell blockGeneratorCell)
        {
            var result = new List<int>();
            var rulesDictionary = GetBlockGenerationRules(blockGeneratorCell);

            var sortedLayers = sortedBlockGenRuleLayersCache[blockGeneratorCell];
            for (int i = 0; i < sortedLayers.Count; i++)
            {
                var layerId = sortedLayers[i];

                for (var j = 0; j < rulesDictionary[layerId].Count; j++)
                {
                    GenerationRulesModel currentRules = rulesDictionary[layerId][j];
                    result.AddRange(currentRules.Blocks);
                }
            }
            return result;
        }

        /// <summary>
        /// The no-generation weight is taken from all rules before any filtering: 1 minus their
        /// chances, floored at 0. Rules are then dropped by compatibility and stop limits. If any
        /// rule is below its minimum, one such rule is chosen without weights. Otherwise rules at
        /// their maximum are dropped and the rest are drawn by normalized chance. For example,
        /// chances 0.2 and 0.3 give a weight of 0.5; if the 0.3 rule is filtered out, the odds
        /// become 0.2/0.7 and 0.5/0.7.
        /// </summary>
        private GenerationRulesModel selectGenerationRuleOnLayer(List<GenerationRulesModel> rulesOnLayer,
            int lastBlockCompatibilityMask, Dictionary<int, int> blockCountCache)
        {
            float notGenerationProbability = GetNotGenerationProbability(rulesOnLayer);

            // Only a mask above 0 filters. A rule survives when it shares at least one bit with
            // the previous layer's mask.
            if (lastBlockCompatibilityMask > 0)
            {
                rulesOnLayer.RemoveAll((GenerationRulesModel rule) =>
                    (rule.BlockCompatibilityMask & lastBlockCompatibilityMask) == 0);
            }

            rulesOnLayer = RemoveLimitedRules(rulesOnLayer);
            List<GenerationRulesModel> criticalRules = GetCriticalGenerationRules(rulesOnLayer, blockCountCache);

            if (criticalRules.Count > 0)
            {
                // Critical rules win outright and are picked through CDRandom, with their Chance
                // ignored.
                return criticalRules[CDRandom.RandomValue(0, criticalRules.Count)];
            }

            rulesOnLayer = RemoveOverGenerationRules(rulesOnLayer, blockCountCache);
            float[] probabilities = NormilizeProbability(rulesOnLayer, notGenerationProbability);
            int index = RandomAction(probabilities);

            // An index equal to Count is the trailing no-generation slot, so null is returned.
            if (index < rulesOnLayer.Count)
            {
                return rulesOnLayer[index];
            }

            return null;
        }

        /// <summary>
        /// Keeps the rules that IsStoppedRule does not stop, in their original order.
        /// </summary>
        private List<GenerationRulesModel> RemoveLimitedRules(List<GenerationRulesModel> rulesOnLayer)
        {
            var result = new List<GenerationRulesModel>();
            foreach (GenerationRulesModel rule in rulesOnLayer)
            {
                if (!IsStoppedRule(rule))
                {
                    result.Add(rule);
                }
            }
            return result;
        }

        /// <summary>
        /// A rule whose StopGenerationCondition matches no cached win condition is never stopped.
        /// Otherwise it stops when the count of that block id on the grid, flying blocks included,
        /// reaches the remainder still required. For example, required 10 with current 7 leaves 3,
        /// and 3 blocks on the grid stop it. MaxOnGrid is checked only when such a condition
        /// exists.
        /// </summary>
        public bool IsStoppedRule(GenerationRulesModel r)
        {
            WinCondition stopCondition = null;
            winConditionsCache.TryGetValue(r.StopGenerationCondition, out stopCondition);

            bool canGenerate = true;
            if (stopCondition != null)
            {
                int remain = stopCondition.RequiredValue - stopCondition.CurrentValue;
                int blocksOnGridCount = GetBlocksOnGridCount(r.StopGenerationCondition, blockCountCache);
                if (blocksOnGridCount >= remain)
                {
                    canGenerate = false;
                }

                if (r.MaxOnGrid > 0 && blocksOnGridCount >= r.MaxOnGrid)
                {
                    canGenerate = false;
                }
            }

            return !canGenerate;
        }

        /// <summary>
        /// Chances summing past 1 give 0 rather than a negative weight.
        /// </summary>
        private float GetNotGenerationProbability(List<GenerationRulesModel> rulesOnLayer)
        {
            float notGenerationProbability = 1;
            rulesOnLayer.ForEach((GenerationRulesModel rule) => notGenerationProbability -= rule.Chance);
            return Mathf.Max(0, notGenerationProbability);
        }

        /// <summary>
        /// A rule is critical when MaxOnGrid is above 0, MinOnGrid is no larger than MaxOnGrid, and
        /// any of its blocks counts below MinOnGrid. For example, min 2, max 5 and a count of 1
        /// makes it critical.
        /// </summary>
        private List<GenerationRulesModel> GetCriticalGenerationRules(List<GenerationRulesModel> rulesOnLayer, Dictionary<int, int> blockCountCache)
        {
            List<GenerationRulesModel> result = new List<GenerationRulesModel>();
            foreach (GenerationRulesModel rule in rulesOnLayer)
            {
                if (rule.MaxOnGrid > 0 && rule.MinOnGrid <= rule.MaxOnGrid)
                {
                    foreach (int blockId in rule.Blocks)
                    {
                        int blockCount = GetBlocksOnGridCount(blockId, blockCountCache);
                        if (blockCount < rule.MinOnGrid)
                        {
                            result.Add(rule);
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Removes entries from the list it was given and returns that same list. Under the same
        /// guard as the critical check, a rule goes when any of its blocks counts at or above
        /// MaxOnGrid, such as a count of 5 with max 5.
        /// </summary>
        private List<GenerationRulesModel> RemoveOverGenerationRules(List<GenerationRulesModel> rulesOnLayer, Dictionary<int, int> blockCountCache)
        {
            rulesOnLayer.RemoveAll((GenerationRulesModel rule) =>
            {
                if (rule.MaxOnGrid > 0 && rule.MinOnGrid <= rule.MaxOnGrid)
                {
                    foreach (int blockId in rule.Blocks)
                    {
                        int blockCount = GetBlocksOnGridCount(blockId, blockCountCache);
                        if (blockCount >= rule.MaxOnGrid)
                            return true;
                    }
                }
                return false;
            });
            return rulesOnLayer;
        }

        /// <summary>
        /// The cache holds only the sector count. Flying blocks of that id are added on every call,
        /// so they are never cached.
        /// </summary>
        private int GetBlocksOnGridCount(int blockId, Dictionary<int, int> blockCountCache)
        {
            int blockCount;
            if (!blockCountCache.TryGetValue(blockId, out blockCount))
            {
                blockCount = GetBlocksOnGridCount(blockId);
                blockCountCache.Add(blockId, blockCount);
            }
            blockCount += grid.GetFlyingCount(blockId);
            return blockCount;
        }

        /// <summary>
        /// Walks every position of the current sector and follows each decoratedBlock chain, so
        /// every layer with the id counts. For example, an id-4 block decorating another id-4 block
        /// adds 2.
        /// </summary>
        private int GetBlocksOnGridCount(int blockId)
        {
            int result = 0;
            List<CellPosition> allPositions = grid.currentSector.allCellPositionList;

            for (int i = allPositions.Count - 1; i >= 0; i--)
            {
                CellPosition pos = allPositions[i];
                if (pos.cell == null || pos.cell.block == null)
                {
                    continue;
                }

                Block curBlock = pos.cell.block;
                while (curBlock != null)
                {
                    if (curBlock.blockModel.Id == blockId)
                    {
                        result++;
                    }
                    curBlock = curBlock.decoratedBlock;
                }
            }
            return result;
        }

        /// <summary>
        /// Dropping the count for the new block's id forces a recount. The destroy subscription
        /// drops it again when the block goes.
        /// </summary>
        private void OnCreatedBlockEvent(Block newBlock)
        {
            if (blockCountCache.ContainsKey(newBlock.blockModel.Id))
            {
                blockCountCache.Remove(newBlock.blockModel.Id);
            }
            newBlock.destroyEventHandler += OnBlockDestroyEvent;
        }

        /// <summary>
        /// Unsubscribes first, then drops the cached count for the destroyed block's id.
        /// </summary>
        private void OnBlockDestroyEvent(Block sender, bool isSilent)
        {
            sender.destroyEventHandler -= OnBlockDestroyEvent;
            if (blockCountCache.ContainsKey(sender.blockModel.Id))
            {
                blockCountCache.Remove(sender.blockModel.Id);
            }
        }

        /// <summary>
        /// Generators are chosen before the queues are filled, because the queue fill walks
        /// currentGenerators.
        /// </summary>
        private void OnGridSectorChanged()
        {
            FillCurrentGenerators();
            FillPreviousSectorBlocksAsQueues();
        }

        /// <summary>
        /// Clears inActiveSector on the old set first, since that flag decides below which
        /// generators may be added. Generators reached from the sector's start positions whose
        /// model lists no sectors are taken first. The full grid is then scanned for generators
        /// whose model lists the current sector id.
        /// </summary>
        private void FillCurrentGenerators()
        {
            for (int i = currentGenerators.Count - 1; i >= 0; i--)
            {
                currentGenerators[i].generator.inActiveSector = false;
            }
            currentGenerators.Clear();

            var startCellPositions = grid.currentSector.finalCellPositions;
            startCellPositions = grid.currentSector.startCellPositions;
            for (int i = 0; i < startCellPositions.Count; i++)
            {
                bool isSearching = true;
                // Follows each start position down its cpFallTo chain to the end, so a generator
                // anywhere along the chain can be found.
                for (CellPosition cpos = startCellPositions[i]; cpos != null; cpos = cpos.cpFallTo)
                {
                    if (cpos.cell == null && collapseSolver.disableFlyThroughHoles)
                    {
                        isSearching = true;
                    }

                    // Generators with a non-empty SectorList are left to the full-grid scan below,
                    // and the inActiveSector check keeps any generator from being added twice.
                    if (isSearching && cpos.generator != null && !cpos.generator.inActiveSector
                        && (cpos.generator.cellModel as BlockGeneratorCellModel).SectorList.Count == 0)
                    {
                        currentGenerators.Add(new CurrentGeneratorInfo(cpos.generator, cpos));
                        cpos.generator.inActiveSector = true;
                        isSearching = false;
                    }
                }
            }

            // scan full grid for generator in the current sector, but not linked with it by fall locks
            int globalGridW = generatorsOnGridCache.GetLength(0);
            int globalGridH = generatorsOnGridCache.GetLength(1);
            for (int gc = 0; gc < globalGridW; gc++)
            {
                for (int gr = 0; gr < globalGridH; gr++)
                {
                    BlockGeneratorCell generator = generatorsOnGridCache[gc, gr];

                    if (generator != null && !generator.inActiveSector
                        && (generator.cellModel as BlockGeneratorCellModel).SectorList.Contains(grid.currentSector.sectorID))
                    {
                        generator.inActiveSector = true;
                        // The entry's position is the global cell the generator occupies.
                        currentGenerators.Add(new CurrentGeneratorInfo(generator,
                            grid.GlobalGetCellPositionForced(gc, gr)));
                    }
                }
            }            
        }

        /// <summary>
        /// Does nothing without a previous sector. Otherwise each current generator that finds
        /// blocks upstream in the previous sector gets them as its forced queue.
        /// </summary>
        private void FillPreviousSectorBlocksAsQueues()
        {
            InGame.GridSector prevSector = grid.prevSector;
            if (prevSector == null)
            {
                return;
            }
            for (int i = currentGenerators.Count - 1; i >= 0; i--)
            {
                CellPosition generatorPosition = currentGenerators[i].cellPosition;
                Queue<List<int>> generatorQueue = GetQueueFromPreviousSector(generatorPosition, prevSector);

                if (generatorQueue.Count > 0)
                {
                    // Assignment replaces the generator's existing forced queue rather than
                    // appending to it.
                    currentGenerators[i].generator.ForcedGenerationBlockQueue = generatorQueue;
                }
            }
        }

        /// <summary>
        /// Walks upstream from the generator along gravityToSearchDir and enqueues each dynamic
        /// block as a one-id stack, nearest first. The walk stops at the first position that is in
        /// the active sector, outside the previous sector, cell-less, empty, static or without
        /// gravity. For example, dynamic blocks 3 then 5 above give [[3], [5]], so 3 is generated
        /// first. The forced queue of the last generator passed is drained and appended after them.
        /// </summary>
        private Queue<List<int>> GetQueueFromPreviousSector(CellPosition cellPosition, InGame.GridSector prevSector)
        {
            Queue<List<int>> result = new Queue<List<int>>();
            // A generator position without gravity has no upstream direction, so the queue stays
            // empty.
            if (cellPosition.gravityDir < 0)
            {
                return result;
            }

            IntVector2 potentialCellOffset = new IntVector2(cellPosition.globalCol, cellPosition.globalRow)
                + Assets.Scripts.inGame.grid.InGameGrid.gravityToSearchDir[cellPosition.gravityDir];
            CellPosition potentialCellPosition =
                grid.GlobalGetCellPositionForced(potentialCellOffset.x, potentialCellOffset.y);
            BlockGeneratorCell generator = null;
            while (potentialCellPosition != null)
            {
                if (potentialCellPosition.isInActiveSector)
                {
                    break;
                }

                if (!prevSector.ContainsCellPosition(potentialCellPosition))
                {
                    break;
                }

                if (potentialCellPosition.cell == null)
                {
                    break;
                }

                if (potentialCellPosition.cell.block == null)
                {
                    break;
                }

                if (!potentialCellPosition.cell.block.dynamic)
                {
                    break;
                }

                result.Enqueue(new List<int>() { potentialCellPosition.cell.block.blockModel.Id });

                if (potentialCellPosition.generator != null)
                {
                    generator = potentialCellPosition.generator;
                }

                if (potentialCellPosition.gravityDir < 0)
                {
                    break;
                }
                // Each step uses the gravity direction of the position just read, so the walk
                // follows bends.
                potentialCellOffset += Assets.Scripts.inGame.grid.InGameGrid.gravityToSearchDir[potentialCellPosition.gravityDir];
                potentialCellPosition =
                    grid.GlobalGetCellPositionForced(potentialCellOffset.x, potentialCellOffset.y);
            }

            if (generator != null)
            {
                // Draining moves that generator's pending stacks here and leaves its own forced
                // queue empty.
                Queue<List<int>> generatorQueue = generator.ForcedGenerationBlockQueue;
                while (generatorQueue.Count > 0)
                {
                    result.Enqueue(generatorQueue.Dequeue());
                }
            }

            return result;
        }

        /// <summary>
        /// Returns one weight per rule plus a last slot for no generation, each divided by the
        /// total so they sum to 1. For example, chances 0.5 and 0.5 with a weight of 0 give [0.5,
        /// 0.5, 0].
        /// </summary>
        private float[] NormilizeProbability(List<GenerationRulesModel> rules, float notGenerationProbability)
        {
            float probSum = 0;
            probSum += notGenerationProbability;
            rules.ForEach((GenerationRulesModel rule) => probSum += rule.Chance);

            float normalizationProbMulCoef = 1.0f / probSum;
            float[] probabilities = new float[rules.Count + 1];
            int i = 0;
            foreach (GenerationRulesModel rule in rules)
            {
                probabilities[i++] = rule.Chance * normalizationProbMulCoef;
            }
            probabilities[i] = notGenerationProbability * normalizationProbMulCoef;
            return probabilities;
        }

        /// <summary>
        /// Picks the first index whose running sum exceeds a uniform random value. For example,
        /// [0.3, 0.5, 0.2] with a draw of 0.6 passes 0.3, then reaches 0.8 and returns 1. When no
        /// index qualifies, the last, no-generation slot is returned.
        /// </summary>
        private int RandomAction(float[] probabilities)
        {
            float rand = UnityEngine.Random.value;
            float probKoef = 0;

            for (int i = 0; i < probabilities.Length; i++)
            {
                probKoef += probabilities[i];
                if (rand < probKoef)
                {
                    return i;
                }
            }
            return probabilities.Length - 1;
        }

        /// <summary>
        /// Registers during Awake, ahead of Init, so components that look this strategy up by type
        /// can find it.
        /// </summary>
        private void Awake()
        {
            SceneComponentProvider.RegisterComponent(typeof (BlockGeneratorCellStrategy), this);
        }
    }
}
