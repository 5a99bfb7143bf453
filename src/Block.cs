using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.modules.utils.pool;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.Scripts.inGame.grid;

/// <summary>
/// A block on a board cell: the pooled logic object behind a BlockView. It keeps the values of its
/// model that change during play (life, link bit, dynamic...), may decorate another block beneath it
/// through decoratedBlock, and reports every change of its life to the view and the board through
/// events. A block is taken from its factory's pool, bound to a model by setBlockModel, and goes back
/// to the pool once it is destroyed.
/// </summary>
public class Block : PoolableMonoBehaviour
{
	public event Action<Block, bool> destroyEventHandler;

	public event Action<Block> damageEventHandler;

	public event Action<Block, bool> damageEventWithCarpet;

	public event Action<Block, bool> focusChangeEventHandler;

	public event Action<Block, bool> onTouchEventHandler;

	public event Action<Block> OnGeneratedEventHandler;

	public event Action<Block> onFallEventHandler;

	public event Action<Block> onFellEventHandler;

	public event Action<Block, bool> onHighlightEventHandler;

	public event Action<Block, bool> onBlackoutEventHandler;

	public event Action<Block, bool, int, int> bridgeChangeEventHanlder;

	public event Action<Block, Vector3> onAlternativeDethEventHandler;

	public event Action<Block> onNormalDethEventHandler;

	public event Action<Block> BlockDataChanged;

	public event Action<Block> StartingCollapse;

	public event Action<Block, bool> InteractionWithBlockChanged;

	public event Action<Block, bool, int, int> ShowHintAction;

	public event Action<Block> HideHintAction;

	#region inspector

	[Header("Пауза после урона")]
	public float delayAfterDamage;

	[Header("Урон соседям при взрыве")]
	public bool allowDamageOnNearBurst = true;

	[Header("Сначала урон подклеткам")]
	public bool isDamageSubCellsFirst;

	#endregion

	[NonSerialized]
	public BlockModel blockModel;

	[NonSerialized]
	public BlockView view;

	[NonSerialized]
	public CellPosition cellPosition;

	[NonSerialized]
	public Block decoratedBlock;

	[NonSerialized]
	public int lifeCount;

	[NonSerialized]
	public bool isDamagable;

	[NonSerialized]
	public int deathColor = -1;

	[NonSerialized]
	public int onFrameChange;

	[NonSerialized]
	public bool touchBlock;

	[NonSerialized]
	public bool isDoubleTapDamaged;

	[NonSerialized]
	public bool allowSubCellsDamage = true;

	[NonSerialized]
	public bool IsFirstFall = true;

	[NonSerialized]
	public int DelayFall;

	protected int _linkBit;
	protected int _minBlockInBlockChain;
	protected bool _dynamic;
	protected bool _damageBypass;
	protected bool isDamageOnNearBurst;
	protected bool unShufflable;

	private bool _isCollapsing;
	private bool _isBeingInteractedWith;

	public int linkBit
	{
		get { return _linkBit; }
	}

	public int minBlockInBlockChain
	{
		get { return _minBlockInBlockChain; }
	}

	public bool dynamic
	{
		get { return _dynamic; }
	}

	/// <summary>
	/// With the bypass set, a hit on this block goes on to the block beneath it (or to the cell when
	/// there is none).
	/// </summary>
	public virtual bool damageBypass
	{
		get { return _damageBypass; }
		set { _damageBypass = value; }
	}

	public bool IsDamageOnNearBurst
	{
		get { return isDamageOnNearBurst; }
	}

	/// <summary>
	/// The colours (link bits) whose matches beside this block damage it.
	/// </summary>
	public int IsDamageOnNearBurstLinkBit { get; set; }

	public bool UnShufflable
	{
		get { return unShufflable; }
	}

	/// <summary>
	/// True while the block moves (falls) or dies; such a block takes no input and no damage.
	/// </summary>
	public bool isCollapsing
	{
		get { return _isCollapsing; }
	}

	/// <summary>
	/// A softer busy mark set by effects that hold the block for a while (wind, delayed damage).
	/// </summary>
	public bool IsKindaCollapsing { get; set; }

	public bool IsBeingInteractedWith
	{
		get { return _isBeingInteractedWith; }
		set
		{
			if (_isBeingInteractedWith == value)
			{
				return;
			}
			_isBeingInteractedWith = value;
			if (InteractionWithBlockChanged != null)
			{
				InteractionWithBlockChanged(this, value);
			}
		}
	}

	public bool isTweening
	{
		get { return LeanTween.isTweening(gameObject); }
	}

	/// <summary>
	/// Set once the block has been destroyed; it stays set until the pool hands the block out again.
	/// </summary>
	public bool Destroyed { get; private set; }

	/// <summary>
	/// A block marked for the alternative death flies to its goal (a win condition target) instead of
	/// exploding.
	/// </summary>
	public bool IsAlternativeDeth { get; private set; }

	public virtual bool IsTarget
	{
		get { return IsAlternativeDeth; }
	}

	public virtual List<Block> innerBlocks
	{
		get { return null; }
	}

	/// <summary>
	/// Binds a pooled block to a model: every value that play may change is copied from the model and
	/// every per-use state is reset.
	/// </summary>
	public virtual void setBlockModel(BlockModel blockModel)
	{
		this.blockModel = blockModel;

		_linkBit = blockModel.LinkBit;
		_minBlockInBlockChain = blockModel.MinBlockInMatch3;
		_dynamic = blockModel.Dynamic;
		_damageBypass = blockModel.DamageByPass;
		lifeCount = blockModel.LifeCount;
		isDamagable = blockModel.IsDamagable;
		isDamageOnNearBurst = blockModel.IsDamageOnNearBurst;
		IsDamageOnNearBurstLinkBit = blockModel.LinkBit;
		unShufflable = blockModel.UnShufflable;

		decoratedBlock = null;
		cellPosition = null;
		deathColor = -1;
		touchBlock = false;
		allowSubCellsDamage = true;
		IsFirstFall = true;
		DelayFall = 0;
		IsKindaCollapsing = false;
		_isBeingInteractedWith = false;
		IsAlternativeDeth = false;
		Destroyed = false;
		SetIsCollapsing(false);
	}

	/// <summary>
	/// Puts dBlock beneath this block; when dBlock dies, the block beneath it takes its place.
	/// Returns the block that was beneath before.
	/// </summary>
	public Block setDecoratedBlock(Block dBlock)
	{
		InGameGrid.NotifyGridOfChange();
		if (decoratedBlock != null)
		{
			decoratedBlock.destroyEventHandler -= OnDestroyDecoratedBlockEvent;
		}
		if (dBlock != null)
		{
			dBlock.transform.parent = transform;
			dBlock.transform.localPosition = Vector3.zero;
			dBlock.cellPosition = cellPosition;
			dBlock.destroyEventHandler += OnDestroyDecoratedBlockEvent;
		}
		Block result = decoratedBlock;
		decoratedBlock = dBlock;
		return result;
	}

	public void SetIsCollapsing(bool value)
	{
		if (_isCollapsing == value)
		{
			return;
		}
		InGameGrid.NotifyGridOfChange();
		_isCollapsing = value;
		if (!value)
		{
			return;
		}
		if (StartingCollapse != null)
		{
			StartingCollapse(this);
		}
		// A living block starts collapsing when it starts to fall.
		if (lifeCount > 0 && !Destroyed && onFallEventHandler != null)
		{
			onFallEventHandler(this);
		}
	}

	public bool willLink(Block block)
	{
		return block != null && willLink(block.linkBit);
	}

	public bool willLink(int linkBit)
	{
		return (this.linkBit & linkBit) != 0;
	}

	/// <summary>
	/// Takes one life. A block whose life runs out starts collapsing and is destroyed. Returns true
	/// when the hit goes on to the layer beneath: through the bypass to the decorated block (or the
	/// cell), or to the cell once the last block of the stack has died.
	/// </summary>
	public virtual bool damage(DamageType dmgType, bool makeCarpet = false)
	{
		InGameGrid.NotifyGridOfChange();
		Block dBlock = decoratedBlock;
		bool destroyed = false;
		if (lifeCount > 0)
		{
			lifeCount--;
			if (lifeCount <= 0)
			{
				destroyed = true;
				SetIsCollapsing(true);
				destroySelf(false);
			}
			else
			{
				onDamage(makeCarpet);
			}
		}
		if (damageBypass)
		{
			return dBlock == null || dBlock.damage(dmgType, makeCarpet);
		}
		return destroyed && dBlock == null;
	}

	protected virtual void onDamage(bool makeCarpet = false)
	{
		if (damageEventHandler != null)
		{
			damageEventHandler(this);
		}
		if (damageEventWithCarpet != null)
		{
			damageEventWithCarpet(this, makeCarpet);
		}
	}

	/// <summary>
	/// A second call does nothing. A silent destroy skips the death effects of the view.
	/// </summary>
	public virtual void destroySelf(bool isSilent = false)
	{
		if (Destroyed)
		{
			return;
		}
		InGameGrid.NotifyGridOfChange();
		Destroyed = true;
		onDestroy(isSilent);
	}

	/// <summary>
	/// Listeners (the cell, the view, win conditions, the score) hear the death first; the block then
	/// goes back to its pool.
	/// </summary>
	protected virtual void onDestroy(bool isSilent = false)
	{
		if (decoratedBlock != null)
		{
			decoratedBlock.destroyEventHandler -= OnDestroyDecoratedBlockEvent;
		}
		if (destroyEventHandler != null)
		{
			destroyEventHandler(this, isSilent);
		}
		onReadyToRelease();
	}

	public void setAlternativeDeth(Vector3 dst)
	{
		IsAlternativeDeth = true;
		if (onAlternativeDethEventHandler != null)
		{
			onAlternativeDethEventHandler(this, dst);
		}
	}

	public void setNormalDeath()
	{
		IsAlternativeDeth = false;
		if (onNormalDethEventHandler != null)
		{
			onNormalDethEventHandler(this);
		}
	}

	/// <summary>
	/// The cells this block damages itself when it dies before its own cell (none for a plain block).
	/// </summary>
	public virtual List<CellPosition> GetDmgCellPositions(CellPosition myCellPos, bool makeCarpet, DamageType damageSourceType)
	{
		return new List<CellPosition>();
	}

	/// <summary>
	/// The damage controllers this block starts under its own when its cell is damaged (none for a
	/// plain block); subclasses add theirs to the list.
	/// </summary>
	public virtual List<CellPositionDamagingController> GetSubCellPosDmgController(CellPositionDamagingControllerFactory cpDmgControllerFactoy, CellPositionDamagingController cpDmgController, CellPosition myCellPos, InGameGrid grid, bool makeCarpet)
	{
		return new List<CellPositionDamagingController>();
	}

	/// <summary>
	/// The model's nearBurstDamageType is a mask of the damage types that hurt the block from a
	/// neighbouring cell.
	/// </summary>
	public bool IsDamageOnNearBurstPossible(DamageType damageSourceType)
	{
		return (blockModel.nearBurstDamageType & (int)damageSourceType) != 0;
	}

	public virtual bool CanProduceBlock(BlockModel blockModel)
	{
		return false;
	}

	public void OnCellChange(CellPosition cellPosition)
	{
		if (view != null)
		{
			view.OnCellChange(cellPosition);
		}
	}

	public void SetAccent(int inGameAccentLayer)
	{
		if (view != null)
		{
			view.SetAccent(inGameAccentLayer);
		}
	}

	public void onTouchDown()
	{
		if (onTouchEventHandler != null)
		{
			onTouchEventHandler(this, true);
		}
	}

	public void onTouchUp()
	{
		touchBlock = false;
		if (onTouchEventHandler != null)
		{
			onTouchEventHandler(this, false);
		}
	}

	/// <summary>
	/// A touch that leaves the cell lets the block go, as a release does.
	/// </summary>
	public void OnTouchExit()
	{
		onTouchUp();
	}

	public void onFocusIn()
	{
		if (focusChangeEventHandler != null)
		{
			focusChangeEventHandler(this, true);
		}
	}

	public void onFocusOut()
	{
		if (focusChangeEventHandler != null)
		{
			focusChangeEventHandler(this, false);
		}
	}

	public void onFell()
	{
		if (onFellEventHandler != null)
		{
			onFellEventHandler(this);
		}
	}

	public void OnGenerated()
	{
		if (OnGeneratedEventHandler != null)
		{
			OnGeneratedEventHandler(this);
		}
	}

	public void OnShuffleStarted()
	{
		if (view != null)
		{
			view.OnShuffleStarted();
		}
	}

	public void OnShuffleEnded()
	{
		if (view != null)
		{
			view.OnShuffleEnded();
		}
	}

	public void ShowHint(bool isMatch3, int shuffleXDir, int shuffleYDir)
	{
		if (ShowHintAction != null)
		{
			ShowHintAction(this, isMatch3, shuffleXDir, shuffleYDir);
		}
	}

	public void HideHint()
	{
		if (HideHintAction != null)
		{
			HideHintAction(this);
		}
	}

	public void drawBridge(int dCol, int dRow)
	{
		if (bridgeChangeEventHanlder != null)
		{
			bridgeChangeEventHanlder(this, true, dCol, dRow);
		}
	}

	public void removeBridge()
	{
		if (bridgeChangeEventHanlder != null)
		{
			bridgeChangeEventHanlder(this, false, 0, 0);
		}
	}

	protected void OnBlockDataChanged()
	{
		if (BlockDataChanged != null)
		{
			BlockDataChanged(this);
		}
	}

	protected virtual void OnEnable()
	{
	}

	protected virtual void OnDisable()
	{
	}

	private void OnDestroyDecoratedBlockEvent(Block dBlock, bool isSilent)
	{
		dBlock.destroyEventHandler -= OnDestroyDecoratedBlockEvent;
		if (dBlock != decoratedBlock)
		{
			return;
		}
		setDecoratedBlock(dBlock.decoratedBlock);
	}
}
