/*
 * Runs a level's pre-win sequence: on StartAction it hides a set of panels, shows a coin
 * container, clears jelly, and damages bonus blocks on the current sector one by one in weighted
 * order. It then fills random target cells with bomb or firework blocks and destroys bonus blocks
 * twice more. Each destroyed priced bonus block spawns coins that fly to a UI target, increment a
 * label and publish its value to PreWinCoinContainer.Result. Bonus blocks the factories create
 * outside generation are exploded after they settle. Coroutines stay in step through the cycle
 * controller's activity confirmation, its IsSomethingHappening check and three shared block sets.
 */
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.Modules.utils.singletone;
using System.Collections;
using UnityEngine;
using Assets.Scripts.inGame.grid;
using System.Collections.Generic;
using System;
using Assets.scripts.controllers;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.InGameCycleController;
using System.Linq;
using Assets.modules.Sounds;
using Assets.Modules.utils.DeviceStatus;
using Assets.Scripts.Utils.MVVMUtils;
using Random = UnityEngine.Random;

public class CatsPreWinExploder : PreWinElementsExploder
{
    [SerializeField]
    GameObject[] wcPanels;             // те что мы скрываем

    [SerializeField]
    PreWinCoinContainer MobContainer;

    [SerializeField]
    PreWinCoinContainer NotMobContainer;

    [SerializeField]
    private BlockFactory[] bonusBlockFactories;

    [SerializeField]
    string soundTrigger = "CoinFlown";
    
    /// <summary>
    /// Picked in Start by aspect ratio: 16:9 and 16:10 screens use NotMobContainer, every other
    /// ratio uses MobContainer.
    /// </summary>
    PreWinCoinContainer coinContainer;
    /// <summary>
    /// Computed once, on the first StartAction. The coin target is projected to screen space by the
    /// camera for its NGUI layer, then mapped back to world space through the main camera at depth
    /// 0.
    /// </summary>
    Vector3 flyTarget;

    /// <summary>
    /// Paired with _bonusBlocks by index in Start, so it must not be longer than _bonusBlocks.
    /// </summary>
    [SerializeField]
    int[] blocksPrice;


    [SerializeField]
    GameObject coinPrefab;

    [SerializeField]
    Transform coinsParent;
    /// <summary>
    /// Spacing in seconds between damaged blocks in DamagingCoroutine, and the per-frame activity
    /// window while a fallen block settles.
    /// </summary>
    float delta = 0.5f;
    /// <summary>
    /// Set by StartAction; CheckForActionAvailability returns its negation, so the action starts at
    /// most once.
    /// </summary>
    bool used = false;

    /// <summary>
    /// Keeps factory subscriptions and the fly target from being set up again on a later
    /// StartAction.
    /// </summary>
    bool firstLaunch = true;

    /// <summary>
    /// True from just before StartGeneration until SettingCoroutine ends. OnBonusBlockCreated
    /// ignores blocks made in that window, leaving them to DestroyAllBonusBlock.
    /// </summary>
    bool isPreWinGeneration = false;

    /// <summary>
    /// Keyed by the models of _bonusBlocks. A block's blockModel finds a price only when it equals
    /// one of these keys; otherwise the fallback paths give 2 coins or no reward.
    /// </summary>
    Dictionary<BlockModel, int> pricesDictionary = new Dictionary<BlockModel, int>();
    bool hiden = false;
    
    /// <summary>
    /// Four diagonal directions for the coin curve's control point. SpawnCoin picks one by coin
    /// index and wraps index 4 and above to 0.
    /// </summary>
    Vector3[] OffsetVectors = { new Vector2(-1, 1), new Vector3(1, 1), new Vector2(1, -1), new Vector2(-1,-1) };

    public class BlockCellPosPair
    {
        public Block block;
        public CellPosition cellPos;
    }

    /// <summary>
    /// Blocks already handled by BlockFallingWaitingCoroutine. FindCellPositionsWithBonusBlocks
    /// skips them, so they are not queued a second time.
    /// </summary>
    HashSet<Block> killingByCoroutines = new HashSet<Block>();
    /// <summary>
    /// Bonus blocks queued for DamagingCoroutine. Destroyed or falling blocks leave the set, and
    /// the coroutine damages only blocks still in it.
    /// </summary>
    HashSet<Block> stableBlocks = new HashSet<Block>();
    /// <summary>
    /// Stops OnTargetBlocksDefined from subscribing the reward handler to the same block twice.
    /// </summary>
    HashSet<Block> subscribedBlocks = new HashSet<Block>();
    /// <summary>
    /// Sort weights for BlockComparer, where a higher weight is damaged earlier. Every bonus type
    /// that reaches the comparer must be listed, or the dictionary indexer throws.
    /// </summary>
    Dictionary<string, int> blockNameToInt = new Dictionary<string, int>() {
            { "fireworkBoxBlock", 5 },
            { "fireworkBlock", 4 },
            { "bigBombBlock", 3 },
            { "tntBombBlock", 2 },
            { "bigTntBombBlock", 1 },
            { "multicolorBlock", 0 },
        };




    #region exploder

    public override void ExternalInit()
    {
        base.ExternalInit();
        // Static flag, cleared again in MainCoroutine just before generation starts.
        MovesChangeBlock.addMovesOnPrewin = true;
    }

    private void Awake()
    {
        StartCoroutine(WaitAndInit());
    }

    /// <summary>
    /// Polls each frame until the controller and its grid exist. It then subscribes to
    /// BuildComplete, or calls the handler directly if the build already finished, so the handler
    /// runs whichever order the two happen in.
    /// </summary>
    private IEnumerator WaitAndInit()
    {
        while (ingameCycleController == null || ingameCycleController.Grid == null)
        {
            yield return null;
        }

        if (!ingameCycleController.Grid.isBuildComplete)
        {
            ingameCycleController.Grid.BuildComplete += Grid_BuildComplete;
        }
        else
        {
            Grid_BuildComplete();
        }
    }

    private void Grid_BuildComplete()
    {
        // Only grids with several sectors hook sector changes, so jelly is cleared before the view
        // moves on.
        if (ingameCycleController.Grid.sectors.Length > 1)
        {
            ingameCycleController.Grid.GridSectorIsGoingToChange += Grid_GridSectorIsGoingToChange;
        }
    }

    private void Grid_GridSectorIsGoingToChange()
    {
        ExplodeJelly();
    }

    private void ExplodeJelly()
    {
        if (ingameCycleController == null || ingameCycleController.Grid == null || ingameCycleController.Grid.currentSector == null)
        {
            return;
        }

        var positionsList = ingameCycleController.Grid.currentSector.allCellPositionList;
        // Goes backwards over the current sector. Each jelly block is destroyed with
        // destroySelf(false) and extends activity by 0.5 s.
        for (int i = positionsList.Count - 1; i >= 0; i--)
        {
            var position = positionsList[i];
            if (position == null)
            {
                continue;
            }

            if (position.ContainsBlock("jellyBlockView"))
            {
                position.cell.block.destroySelf(false);
                ingameCycleController.ConfirmActivityFor(0.5f);
            }
        }
    }

    private void Start()
    {
        time = null;
        // Takes the first resource whose model is TimesInGameResourceModel. If none exists, time
        // stays null and StartGeneration falls back to CalcPreWinSteps.
        for (int i = 0; i < ingameCycleController.CurrentInGameResources.Count; i++)
        {
            var inGameResource = ingameCycleController.CurrentInGameResources[i];
            if (inGameResource.inGameResorceModel is TimesInGameResourceModel)
            {
                time = inGameResource;
                break;
            }
        }

        if (DeviceStatus.Instance.AspectRatio == DeviceStatus.AspectRatioSupport.Aspect16by9 || DeviceStatus.Instance.AspectRatio == DeviceStatus.AspectRatioSupport.Aspect16by10)
        {
            coinContainer = NotMobContainer;
        }
        else
        {
            coinContainer = MobContainer;
        }

        // Builds the price table, e.g. blocksPrice {3, 5} gives the first bonus model 3 coins and
        // the second 5.
        for (int i = 0; i < blocksPrice.Length; i++)
        {
            pricesDictionary.Add(_bonusBlocks[i].Model as BlockModel, blocksPrice[i]);
        }
    }

    private void OnBonusBlockCreated(Block block)
    {
        if (isPreWinGeneration)
        {
            return;
        }

        StartCoroutine(BlockFallingWaitingCoroutine(block));

    }

    private IEnumerator BlockFallingWaitingCoroutine(Block block)
    {
        // The block is marked before the 0.7 s wait, and 0.75 s of activity is confirmed so the
        // cycle does not look idle meanwhile.
        killingByCoroutines.Add(block);
        ingameCycleController.ConfirmActivityFor(0.75f);
        yield return new WaitForSeconds(0.7f);
        if (block == null)
        {
            yield break;
        }
        // A block still collapsing is left to OnBonusBlockFell. Otherwise its cell is damaged now.
        if (block.isCollapsing)
        {
            block.onFellEventHandler += OnBonusBlockFell;
        }
        else
        {
            if(ingameCycleController == null)
            {
                yield break;
            }
            var cellPos = block.cellPosition;

            if (cellPos == null)
            {
                yield break;
            }

            // Something is exploding, so the nothing-to-explode streak resets.
            _nothingToExplodeCount = 0;
            ingameCycleController.DamagingManager.DamageCellPositions(new List<CellPosition>() { cellPos }, DamageType.AutoComplete, false, false);

            int coinCount = 0;

            if (pricesDictionary.ContainsKey(block.blockModel))
            {
                coinCount = pricesDictionary[block.blockModel];
            }
            else
            {
                coinCount = 2;
            }

            // Spawns two coins from the cell. Each coin that arrives raises the label once through
            // SpawnCoin's completion callback.
            StartCoroutine(SpawningCoroutine(new Action(OnGoldFlown), 2, cellPos.transform.position));
            ConfirmActivity(Mathf.Max(Time.deltaTime, 0.3f));
        }
    }

    private void OnBonusBlockFell(Block block)
    {
        if (block == null)
        { 
            return; 
        }

        // Unsubscribes first, so one fall starts only one explosion coroutine.
        block.onFellEventHandler -= OnBonusBlockFell;

        if (ingameCycleController == null || ingameCycleController.SubCellPositionDamagingControllerFactory == null || ingameCycleController.Grid == null)
        {
            return;
        }

        StartCoroutine(WaitForChanceToExplodeFallenBlock(block));
    }

    private IEnumerator WaitForChanceToExplodeFallenBlock(Block block)
    {
        // Skips a frame, then keeps confirming delta seconds of activity every frame while the
        // block is collapsing. Its cell is read only after it has settled.
        yield return null;

        while (block.isCollapsing || block.IsKindaCollapsing)
        {
            if (ingameCycleController == null)
            {
                yield break;
            }
            ingameCycleController.ConfirmActivityFor(delta);
            yield return null;

            if (block == null)
            {
                yield break;
            }
        }

        var cellPos = block.cellPosition;

        if (ingameCycleController == null || cellPos == null || cellPos.gameObject == null || cellPos.transform == null)
        {
            yield break;
        }

        _nothingToExplodeCount = 0;
        ingameCycleController.DamagingManager.DamageCellPositions(new List<CellPosition>() { cellPos }, DamageType.AutoComplete, false, false);
        int coinCount = 0;
        if (pricesDictionary.ContainsKey(block.blockModel))
        {
            coinCount = pricesDictionary[block.blockModel];
        }
        else
        {
            coinCount = 2;
        }
        StartCoroutine(SpawningCoroutine(new Action(OnGoldFlown), 2, cellPos.transform.position));
        ConfirmActivity(Mathf.Max(Time.deltaTime, 0.3f));
    } 

    protected override bool CheckForActionAvailability()
    {
        return !used;
    }

    protected override void StartAction()
    {
        // Marked before any setup, so a second availability check fails at once.
        used = true;

        if (firstLaunch)
        {
            foreach (var factory in bonusBlockFactories)
            {
                // Lets bonus blocks created during normal play be exploded by this class.
                factory.blockCreatedEvent += OnBonusBlockCreated;
            }
            firstLaunch = false;
            flyTarget = Camera.main.ScreenToWorldPointForPerspectiveCamera(NGUITools.FindCameraForLayer(coinContainer.coinFlyTarget.layer).WorldToScreenPoint(coinContainer.coinFlyTarget.transform.position), 0f);
        }
        if (!hiden)
        {
            // Panels are hidden and the coin container shown only once, however often StartAction
            // runs.
            for (int i = 0; i < wcPanels.Length; i++)
            {
                wcPanels[i].SetActive(false);
            }
            coinContainer.gameObject.SetActive(true);
            hiden = true;
        }
        StartCoroutine(MainCoroutine());
    }

    private IEnumerator MainCoroutine()
    {
        // Waits until no modal is on top, then one more frame.
        while (_blobManager != null && _blobManager.IsModalOnTop)
        {
            yield return null;
        }
        yield return null;

        ExplodeJelly();
        yield return new WaitForSeconds(0.5f);
        // Each wait loop blocks until the controller reports no activity and no collapse, so
        // damage and generation never overlap a running cascade.
        while (ingameCycleController != null && (ingameCycleController.IsSomethingHappening() || ingameCycleController.CollapseSolver.IsCollapsing))
        {
            yield return null;
        }
        DestroyAllBonusBlock();

        while (ingameCycleController != null && (ingameCycleController.IsSomethingHappening() || ingameCycleController.CollapseSolver.IsCollapsing))
        {
            yield return null;
        }

        // Cleared before generation starts.
        MovesChangeBlock.addMovesOnPrewin = false;

        isPreWinGeneration = true;

        // Generation locks cells and schedules SettingCoroutine; the wait below lets that
        // coroutine's placements and the resulting cascades finish.
        StartGeneration();

        while (ingameCycleController != null && (ingameCycleController.IsSomethingHappening() || ingameCycleController.CollapseSolver.IsCollapsing))
        {
            yield return null;
        }

        // Two passes, two frames apart, catch bonus blocks that appeared from the generated blocks
        // or their cascades.
        DestroyAllBonusBlock();

        yield return null;
        yield return null;

        while (ingameCycleController != null && (ingameCycleController.IsSomethingHappening() || ingameCycleController.CollapseSolver.IsCollapsing))
        {
            yield return null;
        }

        DestroyAllBonusBlock();

        // Ends the action through OnActionCompleted, with no sender.
        AllBonusBlocksDestroyedEvent(null);
    }

    protected override void DestroyAllBonusBlock()
    {
        List<BlockCellPosPair> cellPositionList = FindCellPositionsWithBonusBlocks();
        // An empty scan counts toward the nothing-to-explode streak and completes the action.
        // Otherwise the blocks found join stableBlocks.
        if (cellPositionList.Count <= 0)
        {
            _nothingToExplodeCount++;
            OnActionCompleted();
        }
        else
        {
            _bonusBlockExplosionIteration--;
            _nothingToExplodeCount = 0;
            // With the default delta of 0.5 this usually confirms about 0.6 s, which covers the
            // first step of DamagingCoroutine.
            ConfirmActivity(Mathf.Max(Time.deltaTime, delta) + 0.1f);


            foreach (var pair in cellPositionList)
            {
                if(!stableBlocks.Contains(pair.block))
                {
                    stableBlocks.Add(pair.block);
                }
            }

            // Snapshot taken before the handlers below can remove entries while blocks are being
            // destroyed.
            var stableList = new List<Block>(stableBlocks);

            foreach (var block in stableBlocks)
            {
                block.destroyEventHandler += OnStableBlockDestroy;
                block.onFallEventHandler += OnStableBlockFall;
            }

            // Sorted by type weight, highest first, then left to right, and that is the order
            // DamagingCoroutine follows.
            cellPositionList.Sort(BlockComparer);

            

            StartCoroutine(DamagingCoroutine(cellPositionList));

            OnTargetBlocksDefined(stableList);
        }
    }

    protected override IEnumerator WaitAndDestroyAllBonusBlocks()
    {
        while (_blobManager != null && _blobManager.IsModalOnTop)
        {
            yield return null;
        }
        // Hands DestroyAllBonusBlock to WaitTillNothingIsHappening instead of calling it at once.
        WaitTillNothingIsHappening(DestroyAllBonusBlock);



    }

    private void OnStableBlockDestroy(Block block, bool isSilent)
    {
        stableBlocks.Remove(block);
    }

    private void OnStableBlockFall(Block block)
    {
        // A falling block leaves the damage queue and is exploded once it lands, through
        // OnBonusBlockFell.
        stableBlocks.Remove(block);
        block.onFellEventHandler += OnBonusBlockFell;
    }

    protected List<BlockCellPosPair> FindCellPositionsWithBonusBlocks()
    {
        if (ingameCycleController == null)
        {
            return new List<BlockCellPosPair>();
        }

        var grid = ingameCycleController.Grid;
        List<BlockCellPosPair> cellPositionsList = new List<BlockCellPosPair>();
        
        // Each cell's block chain is walked from the outer block inward through decoratedBlock.
        // The first block whose model id is a bonus id and that no coroutine is handling is taken,
        // so each cell gives at most one pair.
        var allCellPositionsList = grid.currentSector.allCellPositionList;
        for (int i = 0; i < allCellPositionsList.Count; i++)
        {
            CellPosition curCell = allCellPositionsList[i];

            if (curCell.cell == null || curCell.cell.block == null)
            {
                continue;
            }

            Block curBlock = curCell.cell.block;

            while (curBlock != null)
            {
                if (_bonusBlockIdSet.Contains(curBlock.blockModel.Id) && !killingByCoroutines.Contains(curBlock))
                {
                    cellPositionsList.Add(new BlockCellPosPair() { block = curBlock, cellPos = curCell });
                    break;
                }

                curBlock = curBlock.decoratedBlock;
            }
        }

        return cellPositionsList;
    }

    protected override void AllBonusBlocksDestroyedEvent(CellPositionDamagingController sender)
    {
        OnActionCompleted();
    }

    private IEnumerator DamagingCoroutine(List<BlockCellPosPair> pairs)
    {
        // Blocks that left stableBlocks after the sort are skipped. For the others it waits delta
        // seconds, then waits for the damage coroutine to finish, so three stable blocks take at
        // least 1.5 s plus the damage time.
        for (int i = 0; i < pairs.Count; i++)
        {
            if (stableBlocks.Contains(pairs[i].block))
            {
                if(ingameCycleController == null)
                {
                    yield break;
                }
                ingameCycleController.ConfirmActivityFor(delta + 0.1f);
                var cellPos = pairs[i].cellPos;
                yield return new WaitForSeconds(delta);
                if (ingameCycleController == null || ingameCycleController.DamagingManager == null)
                {
                    yield break;
                }
                if (cellPos != null)
                {
                    yield return ingameCycleController.DamagingManager.DamageCellPositionsCoroutine(new List<CellPosition>() { cellPos }, DamageType.AutoComplete, false, false, true);
                }
            }
        }
    }

    protected override void OnTargetBlocksDefined(List<Block> blocks)
    {
        // Magic candy blocks report through PreDestroyStarted and all other blocks through
        // destroyEventHandler. Both paths unsubscribe and reach B_destroyEventHandler once per
        // subscription.
        foreach (var block in blocks)
        {
            if (subscribedBlocks.Contains(block))
            {
                continue;
            }

            subscribedBlocks.Add(block);
            MagicCandyBlock magicCandyBlock = block as MagicCandyBlock;
            if (magicCandyBlock != null)
            {
                magicCandyBlock.PreDestroyStarted += OnMagicCandyPreDestroyStarted;
            }
            else
            {
                block.destroyEventHandler += OnBlockDestroy;
            }

        }
    }

    protected override void InitBonusBlockIdSet()
    {
        // Collects the id of every bank model whose View equals a bonus block's View, so every
        // model sharing a bonus view counts as a bonus.
        _bonusBlockIdSet = new HashSet<int>();

        var models = ingameCycleController.BlockModelBank.GetModelsList();

        for (int i = 0; i < _bonusBlocks.Length; i++)
        {
            BlockModel bonusModel = (BlockModel)_bonusBlocks[i].GetModel(typeof(BlockModel));
            for (int j = 0; j < models.Count; j++)
            {
                if ((models[j] as BlockModel).View == bonusModel.View)
                {
                    _bonusBlockIdSet.Add(models[j].Id);
                }
            }
        }
    }

    private void OnMagicCandyPreDestroyStarted(MagicCandyBlock magicCandyBlock)
    {
        if (magicCandyBlock == null)
        {
            return;
        }

        subscribedBlocks.Remove(magicCandyBlock);
        magicCandyBlock.PreDestroyStarted -= OnMagicCandyPreDestroyStarted;

        B_destroyEventHandler(magicCandyBlock);
    }

    private void OnBlockDestroy(Block block, bool isSilent)
    {
        if (block == null)
        {
            return;
        }

        subscribedBlocks.Remove(block);
        block.destroyEventHandler -= OnBlockDestroy;

        B_destroyEventHandler(block);
    }

    private void B_destroyEventHandler(Block block)
    {
        // Only priced models give a reward, with their price as the coin count.
        if (pricesDictionary.ContainsKey(block.blockModel))
        {
            var count = pricesDictionary[block.blockModel];
            ModificateReward(count, block.transform.position);
        }

    }
    private void ModificateReward(int count, Vector3 startPos)
    {
        StartCoroutine(SpawningCoroutine(new Action(OnGoldFlown), count, startPos));
    }

    /// <summary>
    /// Spawns one coin every two frames; for count 3, coins leave on frames 0, 2 and 4 using
    /// offsets 0, 1 and 2.
    /// </summary>
    private IEnumerator SpawningCoroutine(Action OnCoinFlown, int count, Vector3 startPos)
    {
        for (int i = 0; i < count; i++)
        {
            SpawnCoin(OnCoinFlown, startPos, i);
            yield return null;
            yield return null;
        }
    }

    private void SpawnCoin(Action OnCoinFlown, Vector3 startPos, int num = 0)
    {
        if(num >= OffsetVectors.Length)
        {
            num = 0;
        }

        // The Unity null check on this stops spawning once the component has been destroyed.
        if(this == null || OffsetVectors == null || num >= OffsetVectors.Length || ingameCycleController == null)
        {
            return;
        }

        GameObject coin = Instantiate(coinPrefab, coinsParent);
        coin.SetActive(true);
        coin.transform.position = startPos;
        // A random start phase keeps coins from animating in sync.
        coin.GetComponent<Animator>().Play("coinsPrewin", 0, Random.Range(0f, 1f));
        Vector3 firstPoint = new Vector3();
        // The control point is the start plus the chosen diagonal, jittered by up to 0.3 on each
        // axis and then scaled by 0.7 to 1.6. For num 1 that gives roughly start + (1, 1) × 0.7 to
        // 1.6.
        firstPoint = (startPos + new Vector3(OffsetVectors[num].x + Random.Range(-0.3f, 0.3f), OffsetVectors[num].y + Random.Range(-0.3f, 0.3f)) * Random.Range(0.7f, 1.6f));

        // The coin flies along a curve to flyTarget. On arrival it adds one to the label, is
        // destroyed and notifies the container.
        float duration = FlyingToTargetSpeedAnimation.GetInstance().CustomApplyByPoints(coin, startPos, flyTarget, firstPoint, firstPoint, (obj)   =>
        {
            OnGoldFlown();
            Destroy(coin);
            coinContainer.NotifiOnFlown();
        } ,null);
        // Activity is held for the whole flight, so the cycle waits for the coins.
        ingameCycleController.ConfirmActivityFor(Mathf.Max(duration, Time.deltaTime));
    }

    private void OnGoldFlown()
    {
        // The label must hold an integer or int.Parse throws. The new count is also stored in the
        // static Result.
        coinContainer.coinsLabel.text = (int.Parse(coinContainer.coinsLabel.text) + 1).ToString();
        PreWinCoinContainer.Result = int.Parse(coinContainer.coinsLabel.text);

        AudioManager.Instance.SoundController.Play(soundTrigger, transform.position);
    }

    

    private void OnDestroy()
    {
        // Removes the subscriptions that StartAction made on its first run.
        foreach (var factory in bonusBlockFactories)
        {
            factory.blockCreatedEvent -= OnBonusBlockCreated;
        }
    }

    /// <summary>
    /// Maps a position count to a bomb count for StartGeneration; counts of 41 or more use count /
    /// 3.5 instead.
    /// </summary>
    private static int[] bombNum = { 0, 0, 0, 0, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 6, 6, 6, 6, 7, 7, 7, 8, 8, 8, 8, 9, 9, 9, 10, 10, 10, 10, 11, 11 };

    private int BlockComparer(BlockCellPosPair block1, BlockCellPosPair block2)
    {
        // Example: fireworkBlock (4) against tntBombBlock (2) returns -1, so the firework is
        // damaged first. Equal weights order by smaller x first.
        int block1Weight = blockNameToInt[block1.block.blockModel.Type];
        int block2Weight = blockNameToInt[block2.block.blockModel.Type];

        if (block1Weight > block2Weight)
        {
            return -1;
        }

        if (block2Weight > block1Weight)
        {
            return 1;
        }

        if (block1.block.transform.position.x > block2.block.transform.position.x)
        {
            return 1;
        }

        return -1;
    }


    #endregion

    #region generator
    [Header("Generator Fields")]
    [SerializeField]
    BaseBlockGenerationRule bombGenerator;
    [SerializeField]
    BaseBlockGenerationRule fireworkGenerator;
    [SerializeField]
    BlockModelProvider[] _targetBlocks;
    [SerializeField]
    AbstractBlockSetter _blockSetter;

    float generateDelta = 0.1f;

    /// <summary>
    /// Declared only; not invoked or assigned anywhere in this class.
    /// </summary>
    System.Action GenerationComplete;

    InGameResource time;
    TimesInGameResourceModel timeModel;

    float progress;

    protected void StartGeneration()
    {
        if (ingameCycleController == null)
        {
            return;
        }

        int positionsToGenerateCount;

        // With a time resource, the count is (int)(Times × progress) / 5 using integer division.
        // For example, Times 60 at progress 0.5 gives 30 / 5 = 6 positions and bombNum[6] = 1
        // bomb.
        if(time != null)
        {
            timeModel = time.inGameResorceModel as TimesInGameResourceModel;

            progress = (time as CatsInGameResourceTime).ResourceProgress;

            positionsToGenerateCount = (int)(timeModel.Times * progress) / 5;
        }
        else
        {
            positionsToGenerateCount = ingameCycleController.CalcPreWinSteps();
        }


        int bombs = 0;

        // For example, 50 positions are past the table, so bombs = floor(50 / 3.5) = 14.
        if (positionsToGenerateCount >= bombNum.Length)
        {
            bombs = Mathf.FloorToInt(positionsToGenerateCount / 3.5f);
        }
        else
        {
            bombs = bombNum[positionsToGenerateCount];
        }

        if(time != null)
        {
            StartCoroutine(TimeChangingCoroutine(bombs));
        }
        
        List<CellPosition> positionsToGenerate = new List<CellPosition>();

        // Each chosen cell is locked so later picks skip it. The loop stops early when no
        // available cell is left.
        while (true)
        {
            if (positionsToGenerate.Count >= positionsToGenerateCount)
            {
                break;
            }

            var cellPos = GetSomeCellPosition();
            if(cellPos == null)
            {
                break;
            }
            positionsToGenerate.Add(cellPos);
            cellPos.IsLock = true;
        }

        StartCoroutine(SettingCoroutine(positionsToGenerate, bombs));

        // Covers the 0.1 s gaps between placements plus a margin; for 6 positions that is 0.1 × 5
        // + 0.2 = 0.7 s.
        ingameCycleController.ConfirmActivityFor(generateDelta * (positionsToGenerate.Count - 1) + 2 * generateDelta);
    }

    private IEnumerator TimeChangingCoroutine(int bombs)
    {

        InGameResourceTime timeTimeResource = time as InGameResourceTime;
        int count;
        // Needs the label to parse as an integer; otherwise the countdown is skipped.
        if (!int.TryParse(timeTimeResource.timeLabel.text, out count))
        {
            yield break;
        }

        // Spreads the countdown over bombs × 0.1 s. For example, label 30 with 1 bomb waits about
        // 0.0033 s per step, from 30 down to 0.
        float changeDelta = (float)(bombs * generateDelta) / count;

        for (int i = count; i >= 0; i--)
        {
            timeTimeResource.timeLabel.text = i.ToString();
            yield return new WaitForSeconds(changeDelta);
        }

        timeTimeResource.ModifyAmount(-count);
    }

    private IEnumerator SettingCoroutine(List<CellPosition> positionsToGenerate, int bombs)
    {
        for (int i = 0; i < positionsToGenerate.Count; i++)
        {
            // Stops placing as soon as the game result is a win or the setter or controller is
            // gone.
            if (_blockSetter == null || ingameCycleController == null || ingameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.win)
            {
                break;
            }
            // The first bombs positions get the bomb rule and the rest the firework rule. Each
            // cell is unlocked right after its blocks are set.
            _blockSetter.setBlocks(i < bombs ? bombGenerator.createBlocks(positionsToGenerate[i].cell.BlockStack) : fireworkGenerator.createBlocks(positionsToGenerate[i].cell.BlockStack), positionsToGenerate[i]);
            positionsToGenerate[i].IsLock = false;
            ingameCycleController.WinStepCount--;
            if(time != null)
            {
                time.ModifyAmount(-5);
            }
            // No wait after the last placement, matching the activity estimate in StartGeneration.
            if (i != positionsToGenerate.Count - 1)
            {
                yield return new WaitForSeconds(generateDelta);
            }
        }

        // One more -5 after the loop, in addition to the -5 per placed block.
        if(time != null)
        {
            time.ModifyAmount(-5);
        }

        if (ingameCycleController != null)
        {
            // Win steps are zeroed after the loop whether or not every position was filled, and
            // the completion callback then runs.
            ingameCycleController.WinStepCount = 0;
        }

        if (_completionCallback != null)
        {
            _completionCallback(this);
        }

        // Cleared last, so bonus blocks created during generation are not also picked up by
        // OnBonusBlockCreated.
        isPreWinGeneration = false;

    }

    protected CellPosition GetSomeCellPosition()
    {
        CellPosition cellPosition = null;
        var grid = ingameCycleController.Grid;

        // A random cell is tried first; if it is unavailable, the search widens in rings around
        // it.
        int col = Random.Range(0, grid.width);
        int row = Random.Range(0, grid.height);

        cellPosition = grid[col, row];

        if (CheckForCellPositionAvailability(cellPosition))
        {
            return cellPosition;
        }

        return GetNextAvailableCellPosition(grid, col, row);
    }

    protected CellPosition GetNextAvailableCellPosition(InGameGrid grid, int col, int row)
    {
        CellPosition cellPosition = null;
        // Rings widen up to the larger grid side. Lower bounds fall back to 0 and upper bounds are
        // clamped to the last row and column, which are scanned too.
        for (int distance = 1; distance < (grid.width > grid.height ? grid.width : grid.height); distance++)
        {
            for (int curCol = (col - distance > grid.width ? col - distance : 0); curCol <= (col + distance < grid.width ? col + distance : grid.width - 1); curCol++)
            {
                for (int curRow = (row - distance > grid.height ? row - distance : 0); curRow <= (row + distance < grid.height ? row + distance : grid.height - 1); curRow++)
                {
                    cellPosition = grid[curCol, curRow];

                    if (CheckForCellPositionAvailability(cellPosition))
                    {
                        return cellPosition;
                    }
                }
            }
        }
        return null;
    }

    protected bool CheckForCellPositionAvailability(CellPosition cp)
    {
        // Available means not locked and holding a block whose model View matches any target
        // model's View.
        if (cp != null && !cp.IsLock && cp.cell != null && cp.cell.block != null)
        {
            for (int i = 0; i < _targetBlocks.Length; i++)
            {
                if ((_targetBlocks[i].Model as BlockModel) != null && cp.cell.block.blockModel.View == (_targetBlocks[i].Model as BlockModel).View)
                {
                    return true;
                }
            }
        }
        return false;
    }

    #endregion


}
