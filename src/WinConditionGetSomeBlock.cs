/*
 * Tracks a win condition that requires collecting a number of target blocks. Each collected block
 * flies to the goal icon and counts down the remaining amount until the level is complete.
 * SetWinConditionModel resolves the target models and builds the icon. Once the grid is built,
 * Initialize2 registers matching blocks already on the grid and listens to the block factory for
 * new ones. A registered block's non-silent destruction increments flyingTargetsCount, and when
 * its view is destroyed OnBlockFlown decrements the remaining count _cBlockCount. OnBlockFlown
 * also refreshes the label, animator and scale pulse, and completes the condition at zero.
 */
using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame;
using Assets.scripts.inGame.gridElement.blocks.view;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WinConditionGetSomeBlock : WinCondition
{
    /// <summary>
    /// Maps a variant view name to the view it counts as. For example, a block shown as "iceBlock2"
    /// matches a target whose view is "iceBlock1". "jb_plague" maps to itself, so it matches any
    /// target with that view regardless of Id.
    /// </summary>
    public static Dictionary<string, string> TARGET_VIEW_MAP;

    [Header("UI")]
    public UILabel counter;
    public Transform blockAnchor;
    public UIToggle isCompleteToggle;
    public BlockViewFactoryController blockViewFactory;
    public Transform _blockFlyDstPos;
    public float gridLockTimeout;
    public Animator animator;
    public Transform BlockFlyDestination
    {
        get { return _blockFlyDstPos; }
        set { _blockFlyDstPos = value; }
    }
    public int cBlockCount { get { return _cBlockCount; } }
    public int targetBlockCount { get { return _targetBlockCount; } }
    /// <summary>
    /// Fraction already collected. With a target of 10 and 7 remaining, this gives (10 - 7) / 10 =
    /// 0.3.
    /// </summary>
    public override float Progress { get { return (float)(targetBlockCount - _cBlockCount) / targetBlockCount; } }
    public override int CurrentValue { get { return (targetBlockCount - _cBlockCount); } }
    public override int RequiredValue { get { return (targetBlockCount); } }

    [Header ("Target Scaling Params")]
    [SerializeField] private Transform scaleTarget;
    [SerializeField] private float downSpeed = 0.05f;
    [SerializeField] private float upSpeed = 0.2f;
    [SerializeField] private float maxValue = 3f;
    [SerializeField] private float stepPerBlock = 0.6f;
    [SerializeField] private float targetScale = 1f;

    /// <summary>
    /// Set in Initialize2 when any target view is "jb_plague". Each newly created matching block
    /// then raises both the remaining and the target count by one.
    /// </summary>
    private bool increaseCounterOnDestroy = false;
    public bool withSlash = false;
    private int flyingTargetsCount = 0;

    public event Action<Block> WinConditionBlockApplyed;

    private List<BlockModel> targetBlockModels;
    public List<BlockModel> TargetBlocks { get { return targetBlockModels; } }

    private int _targetBlockCount;
    private LvlModel _lvlModel;
	private Vector3 _dstPos;
	private int _cBlockCount;
    private DeviceStatus _deviceStatus;
    private BlockFactoryController bFactory;
    private ModelBankProvider blockModelBankProvider;

    /// <summary>
    /// True when the registered blocks plus those still flying cover the remaining amount. For
    /// example, 3 on the grid plus 1 flying against 4 remaining is enough.
    /// </summary>
    public bool isEnoughGenerated { get { return (targetBlocks.Count + flyingTargetsCount >= _cBlockCount); } }

    private List<Block> targetBlocks = new List<Block>();

    static WinConditionGetSomeBlock()
    {
        var viewNames = Match3Editor.BlockModelProvider.BlockViewEnum2String;
        TARGET_VIEW_MAP = new Dictionary<string, string>
        {
            { viewNames[Match3Editor.BlockModelProvider.BlockView.jb_box2], viewNames[Match3Editor.BlockModelProvider.BlockView.jb_box1] },
            { viewNames[Match3Editor.BlockModelProvider.BlockView.jb_box3], viewNames[Match3Editor.BlockModelProvider.BlockView.jb_box1] },
            { viewNames[Match3Editor.BlockModelProvider.BlockView.jb_box4], viewNames[Match3Editor.BlockModelProvider.BlockView.jb_box1] },
            { viewNames[Match3Editor.BlockModelProvider.BlockView.jb_box5], viewNames[Match3Editor.BlockModelProvider.BlockView.jb_box1] },
            { viewNames[Match3Editor.BlockModelProvider.BlockView.jb_chain2], viewNames[Match3Editor.BlockModelProvider.BlockView.jb_chain1] },
            { "iceBlock2", "iceBlock1" },
            { "statueBlockView2", "statueBlockView1" },
            { "statueBlockView3", "statueBlockView1" },
            { "pearl2", "pearl" },
            { "cyanCrabBlock", "redCrabBlock" },
            { "greenCrabBlock", "redCrabBlock" },
            { "blueCrabBlock", "redCrabBlock" },
            { "yellowCrabBlock", "redCrabBlock" },
            { "purpleCrabBlock", "redCrabBlock" },
            { "jb_plague", "jb_plague" }
        };
    }

	/// <summary>
	/// blockModelBankProvider is filled by RegisterComponents. With fewer than three targets, only
	/// the first model gets an icon. With three or more, the complete toggle is hidden and icons
	/// are created from index 1 onward. A missing model, empty view or failed view creation stops
	/// icon creation without an error.
	/// </summary>
	public override void SetWinConditionModel(WinConditionModel winConditionModel)
	{
		base.SetWinConditionModel(winConditionModel);

		var blockWinCondition = (BlockWinConditionModel)winConditionModel;

        targetBlockModels = new List<BlockModel>();
        foreach (var blockID in blockWinCondition.TargetBlocks)
        {
            targetBlockModels.Add(blockModelBankProvider.modelBank.getModelById(blockID) as BlockModel);
        }

        _targetBlockCount = blockWinCondition.TargetBlockCount;
        // The remaining count starts equal to the target count and only decreases in OnBlockFlown,
        // while IncreaseTargetAmount raises both together.
        _cBlockCount = targetBlockCount;

        if (targetBlockModels.Count < 3)
        {
            if (targetBlockModels[0] == null || string.IsNullOrEmpty(targetBlockModels[0].View))
            {
                return;
            }
            var blockView = blockViewFactory.createBlockView(targetBlockModels[0].View);
            if (blockView == null)
            {
                return;
            }
            blockView.transform.parent = blockAnchor.transform;
            blockView.transform.localPosition = Vector3.zero;
            blockView.transform.localScale = Vector3.one;
            SetEqualLayer(blockView.transform, blockAnchor.transform);
        }
        else
        {
            isCompleteToggle.gameObject.SetActive(false);
            for (int i = 1; i < targetBlockModels.Count; i++)
            {
                if (targetBlockModels[i] == null || string.IsNullOrEmpty(targetBlockModels[i].View))
                {
                    return;
                }
                var blockView = blockViewFactory.createBlockView(targetBlockModels[i].View);
                if (blockView == null)
                {
                    return;
                }
                blockView.transform.parent = blockAnchor.transform;
                blockView.transform.localPosition = Vector3.zero;
                blockView.transform.localScale = Vector3.one;
                SetEqualLayer(blockView.transform, blockAnchor.transform);
            }
        }
    }
	
	public override bool checkOnWin()
	{
		return isComplete;
	}

	protected override void onComplete ()
	{
        // Still-registered target blocks switch to a normal death, so they no longer fly to the
        // goal after completion.
        targetBlocks.ForEach(block => { block.setNormalDeath(); });
		isCompleteToggle.value = true;

        base.onComplete();
	}
	
	protected override void OnDestroy ()
	{
        // Releases the factory and block subscriptions. The resolution unsubscribe uses the same
        // condition as the subscribe in Initialize2.
        bFactory.onCreateBlockEvent -= onCreateBlockEvent;
        targetBlocks.ForEach(block => { block.destroyEventHandler -= onBlockDestroyEvent; });
        targetBlocks.Clear();
        flyingTargetsCount = 0;

        if (_deviceStatus != null && _deviceStatus.IsRotationForbidden == false)
        {
            _deviceStatus.OnResolutionChange -= OnResolutionChanged;
        }

		base.OnDestroy();
	}

    public override void OnGridAppeared(InGameLayerCompositionComponent gridContainer)
    {
        base.OnGridAppeared(gridContainer);
        StartCoroutine(ReInit2());
    }

    /// <summary>
    /// Keeps remaining and target counts in step, so CurrentValue is unchanged and only the
    /// required amount grows.
    /// </summary>
    public override void IncreaseTargetAmount(int delta)
    {
        _cBlockCount += delta;
        _targetBlockCount += delta;
        if (counter != null)
        {
            counter.text = CalcLabelText();
        }
    }

    public void OnResolutionChanged(Vector2 newRes)
    {
        StartCoroutine(ReInit2());
    }

    public bool IsValidBlockForTarget(BlockModel blockModel)
    {
        return IsMatchedTarget(blockModel);
    }

    /// <summary>
    /// Removes a block without counting it and detaches its destroy handler, so its later
    /// destruction has no effect on the count.
    /// </summary>
    public void RemoveBlockFromTargets(Block block)
    {
        if (targetBlocks.Contains(block))
        {
            block.destroyEventHandler -= onBlockDestroyEvent;
            targetBlocks.Remove(block);
        }
    }

    protected override void Start()
    {
        base.Start();

        Initialize();
    }

    private void Initialize()
    {
        _lvlModel = LobbyToInGamePasser.getInstance().LastRunnedLvl;

        if (counter != null)
	        counter.text = CalcLabelText();

        StartCoroutine(Initialize2());

        // if already complete
        if (_cBlockCount <= 0)
            if (!isComplete)
            {
                isComplete = true;
                onComplete();
            }
    }

	private IEnumerator Initialize2()
	{
		yield return null;
		
		// Waits until the grid has finished building, because the fly destination and the grid
		// scan depend on it.
		while (!grid.isBuildComplete)
			yield return null;
		
		_dstPos = CalcBlockFyingDst();

        for (int i = 0; i < targetBlockModels.Count; i++)
        {
            if (targetBlockModels[i].View == "jb_plague")
            {
                increaseCounterOnDestroy = true;
            }
        }

        // listen for creating target blocks
        bFactory.onCreateBlockEvent += onCreateBlockEvent;

        // note already existing target blocks

        List<CellPosition> cellPositions = grid.globalCellPositionList;
        // Walks every cell's decorator chain so that matching blocks layered under others are
        // registered too.
        for (int index = cellPositions.Count - 1; index >= 0; index--)
        {
            CellPosition cellPosition = cellPositions[index];
            if (cellPosition.cell != null)
            {
                Block block = cellPosition.cell.block;
                while (block != null)
                {
                    if (IsMatchedTarget(block.blockModel))
                        noteBlock(block);

                    block = block.decoratedBlock;
                }
            }
        }

        _deviceStatus = ComponentProvider.GetProviderComponent(typeof(DeviceStatus)) as DeviceStatus;
        if (_deviceStatus != null && _deviceStatus.IsRotationForbidden == false)
        {
            _deviceStatus.OnResolutionChange += OnResolutionChanged;
        }
    }

    public bool IsMatchedTarget(BlockModel model)
    {
        foreach (BlockModel targetModel in targetBlockModels)
        {
            if (model.Id == targetModel.Id)
            {
                return true;
            }
            if (TARGET_VIEW_MAP.ContainsKey(model.View) && TARGET_VIEW_MAP[model.View] == targetModel.View)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// On a match, num holds the index of the matching target. A false result leaves num at the
    /// last index checked, or -1 for an empty list, so callers use it only on true.
    /// </summary>
    private bool IsMatchedTarget(BlockModel model, out int num)
    {
        num = -1;
        for (int i = 0; i < targetBlockModels.Count; i++)
        {
            num = i;
            var targetModel = targetBlockModels[i];
            if (model.Id == targetModel.Id)
            {
                return true;
            }
            if (TARGET_VIEW_MAP.ContainsKey(model.View) && TARGET_VIEW_MAP[model.View] == targetModel.View)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Eases the icon scale toward targetScale, shrinking by downSpeed and growing by upSpeed per
    /// frame, always within [1, maxValue]. For example, a pulse from 1 to 1.6 grows through 1.2,
    /// 1.4 and then 1.6. Reaching the target resets targetScale to 1, after which the icon shrinks
    /// back by 0.05 per frame.
    /// </summary>
    protected void Update()
    {
        if (scaleTarget != null)
        {
            if (scaleTarget.transform.localScale.x > targetScale)
            {
                var scale = scaleTarget.transform.localScale;
                var newScale = Mathf.Clamp(scale.x - downSpeed, 1f, maxValue);
                scaleTarget.transform.localScale = Vector3.one * newScale;
            }
            else if (scaleTarget.transform.localScale.x < targetScale)
            {
                var scale = scaleTarget.transform.localScale;
                var newScale = Mathf.Clamp(scale.x + upSpeed, 1f, targetScale);
                scaleTarget.transform.localScale = Vector3.one * newScale;
            }
            else if (scaleTarget.transform.localScale.x == targetScale)
            {
                if (targetScale != 1f) targetScale = 1f;
            }
        }
    }

    /// <summary>
    /// After the grid reappears or the resolution changes, the projected goal position can move, so
    /// every matching block on the grid is pointed at the recomputed _dstPos.
    /// </summary>
    private IEnumerator ReInit2()
	{
		yield return null;
		_dstPos = CalcBlockFyingDst();

        List<CellPosition> cellPositions = grid.globalCellPositionList;
        for (int index = cellPositions.Count - 1; index >= 0; index--)
        {
            CellPosition cellPosition = cellPositions[index];
            if (cellPosition.cell != null)
            {
                Block block = cellPosition.cell.block;
                while (block != null)
                {
                    if (IsMatchedTarget(block.blockModel))
                        block.setAlternativeDeth(_dstPos);
                    block = block.decoratedBlock;
                }
            }
        }
    }

	private Vector3 CalcBlockFyingDst()
	{
		// Bonus levels use the fixed BlockFlyDestination transform. Otherwise, the icon anchor's
		// screen position under myCamera is projected into inGameCamera's world, and z is then
		// flattened to 0.
		Vector3 dstPos = _lvlModel.IsBonus
			? BlockFlyDestination.position
			: CameraExtension.ScreenToWorldPointForPerspectiveCamera(inGameCamera,
				myCamera.WorldToScreenPoint(blockAnchor.position), 0f);
		dstPos.Set(dstPos.x, dstPos.y, 0);
		return dstPos;
	}

	private void OnTargetBlockApplyed(Block fromPosition)
	{
        if (WinConditionBlockApplyed != null)
        {
            WinConditionBlockApplyed(fromPosition);
        }
    }

    protected override void RegisterComponents()
    {
        base.RegisterComponents();
        blockModelBankProvider = (BlockModelBankProvider)SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider));
        bFactory = (BlockFactoryController)SceneComponentProvider.GetComponent(typeof(BlockFactoryController));
    }

    /// <summary>
    /// Silent destruction only unregisters the block. A counted block increments flyingTargetsCount
    /// and is credited in OnBlockFlown, either at once if its view is already gone or when the
    /// view's GameObject is destroyed.
    /// </summary>
    private void onBlockDestroyEvent(Block block, bool isSilent)
    {
        if (block == null)
            return;

        block.destroyEventHandler -= onBlockDestroyEvent;
        targetBlocks.Remove(block);

        if (isSilent)
            return;

        OnTargetBlockApplyed(block);
        if (_cBlockCount > 0)
        {
            flyingTargetsCount++;
            if (block.view.isDestroyed)
            {
                OnBlockFlown();
            }
            else
            {
                block.view.OnGameObjectDestroyed += OnBlockFlown;
            }
        }
    }

    /// <summary>
    /// Ignored once the condition is complete. The progress value captured beforehand lets
    /// OnProgressChanged see the change.
    /// </summary>
    protected void OnBlockFlown(BlockView sender = null)
    {
        if (sender != null)
        {
            sender.OnGameObjectDestroyed -= OnBlockFlown;
        }

        if (isComplete)
        {
            return;
        }

        int old = CurrentValue;

        _cBlockCount--;

        flyingTargetsCount--;
        if (counter != null)
            counter.text = CalcLabelText();
        if (animator != null)
        {
            animator.enabled = true;
            animator.SetTrigger("changed");
        }

        NotifiOnFlown();

        OnProgressChanged(old);
        
	    if (_cBlockCount <= 0)
        {
            if (!isComplete)
            {
                isComplete = true;
                onComplete();
            }
        }
    }

    private void NotifiOnFlown()
    {
        if (scaleTarget != null)
        {
            // Each collected block adds stepPerBlock to the scale goal, capped at maxValue, so
            // rapid collections stack the pulse.
            targetScale = Mathf.Clamp(scaleTarget.localScale.x + stepPerBlock, 1f, maxValue);
        }
    }

    /// <summary>
    /// Factory products are ignored after completion. A matching product flies to a destination
    /// offset by its target index.
    /// </summary>
    private void onCreateBlockEvent(Block product)
	{
		if(isComplete) return;
		if(product == null) return;
	    int matchNum = -1;
		if (IsMatchedTarget(product.blockModel, out matchNum))
        {
            noteBlock(product, matchNum);
            if (increaseCounterOnDestroy)
            {
                IncreaseTargetAmount(1);
            }
        }
    }

    private void noteBlock(Block block, int mNum)
	{
		targetBlocks.Add(block);
	    block.destroyEventHandler += onBlockDestroyEvent;
		block.setAlternativeDeth( GetDstPos(mNum) );
	}

    private void noteBlock(Block block)
	{
		targetBlocks.Add(block);
		block.destroyEventHandler += onBlockDestroyEvent;
		block.setAlternativeDeth(_dstPos);
	}
    
    /// <summary>
    /// Shifts x by 0.65 per index above 1. Indices 0 and 1 get no offset, and index 3 gets +1.3.
    /// </summary>
    private Vector3 GetDstPos(int num)
    {
        Vector3 newDstPos = _dstPos;
        newDstPos.x += Math.Max(0, (num - 1) * .65f);
        return newDstPos;
    }

    private string CalcLabelText()
    {
        if (withSlash)
        {
            // For example, 7 remaining out of 10 shows "7/10".
            return _cBlockCount.ToString() + "/" + _targetBlockCount;
        }
        return _cBlockCount.ToString();
    }

}
