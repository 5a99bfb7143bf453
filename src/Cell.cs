/*
 * Base cell that sits at a grid position and holds a stack of blocks linked through
 * decoratedBlock. It can also wrap further cell layers linked through decoratedCell. Block
 * changes, damage, fall and death notifications are passed down the decorated cell chain, so every
 * layer keeps the same block and position. Changes to blocks, decorated cells or damage first
 * notify the grid, and block changes end by refreshing which block views are visible.
 */
using System;
using System.Collections.Generic;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.gridElement.cells.view;
using Assets.Scripts.inGame.grid;
using UnityEngine;

public class Cell : MonoBehaviour
{
	public event Action<Cell> DestroyEventHandler;

	public event Action<Cell> DamageEventHandler;

	public virtual event Action<Cell> SpecialAction1EventHandler;

	public event Action<Cell> OnFallEventHandler;

	public event Action<Cell> OnFellEventHandler;

	public event Action<Cell, Vector3> OnAlternativeDethEventHandler;

	public event Action<Cell> OnNormalDethEventHandler;

	public event Action<Cell, Block> BlockChanged;

	public int LockBit
	{
		get
		{
			// The lock bits of this layer and all decorated layers are combined with bitwise OR.
			return (decoratedCell != null) ? (this.lockBit | this.decoratedCell.LockBit) : this.lockBit;
		}
	}

	public List<Block> BlockStack
	{
		get
		{
			List<Block> list = new List<Block>(3);
			Block block = this.block;
			while (block != null)
			{
				list.Add(block);
				block = block.decoratedBlock;
			}
			return list;
		}
	}

	public virtual void SetCellModel(CellModel cellModel)
	{
		this.cellModel = cellModel;
		this.lockBit = cellModel.LockBit;
		this.lifeCount = cellModel.LifeCount;
	}

	public virtual Block SetBlock(Block block, float? animDuration = null, bool? rightTween = null)
	{
		InGameGrid.NotifyGridOfChange();
		// The decorated layer gets the block first, so every layer of the cell chain points at the
		// same block.
		if (this.decoratedCell != null)
		{
			this.decoratedCell.SetBlock(block, null, null);
		}
		Block result = this.block;
		this.block = block;
		if (block != null)
		{
			block.OnCellChange(this.cellPosition);
			block.cellPosition = this.cellPosition;
			block.onFrameChange = Time.frameCount;
		}
		// The old block loses its position only if it still points at this cell; a block that has
		// moved elsewhere keeps its new position.
		if (result != null && result != block && result.cellPosition == this.cellPosition)
		{
			result.cellPosition = null;
		}
		if (this.BlockChanged != null)
		{
			// Listeners receive the block that was replaced, which may be null.
			this.BlockChanged(this, result);
		}
		this.SetCellBlockViews();
		return result;
	}

	public virtual void SetAccent(int inGameAccentLayer)
	{
		if (this.decoratedCell != null)
		{
			this.decoratedCell.SetAccent(inGameAccentLayer);
		}
		if (this.block != null)
		{
			this.block.SetAccent(inGameAccentLayer);
		}
		if (this.view != null)
		{
			this.view.SetAccent(inGameAccentLayer);
		}
	}

	public Cell SetDecoratedCell(Cell dCell)
	{
		InGameGrid.NotifyGridOfChange();
		if (this.decoratedCell != null)
		{
			this.decoratedCell.DestroyEventHandler -= this.OnDestroyCellEvent;
		}
		if (dCell != null)
		{
			// The new layer is parented under this cell at its origin and takes over its position
			// and block. It reports its destruction here so it can be unlinked.
			dCell.transform.parent = base.transform;
			dCell.transform.localPosition = Vector3.zero;
			dCell.DestroyEventHandler += this.OnDestroyCellEvent;
			dCell.cellPosition = this.cellPosition;
			dCell.SetBlock(this.block, null, null);
		}
		Cell result = this.decoratedCell;
		this.decoratedCell = dCell;
		return result;
	}

	public virtual void Damage(DamageType dmgType, bool makeCarpet = false)
	{
		InGameGrid.NotifyGridOfChange();
		// The decorated layer is read before this layer can be destroyed, and afterwards it
		// receives the same damage type without the carpet flag. Only a drop to exactly zero
		// destroys the layer: with lifeCount 2, the first hit raises the damage event and the
		// second destroys it.
		Cell cell = this.decoratedCell;
		this.lifeCount--;
		if (this.lifeCount == 0)
		{
			this.DestroySelf();
		}
		else
		{
			this.OnDamage();
		}
		if (cell != null)
		{
			cell.Damage(dmgType, false);
		}
	}

	public virtual void DestroySelf()
	{
		this.OnDestroyThis();
	}

	public void OnFall()
	{
		if (this.decoratedCell != null)
		{
			this.decoratedCell.OnFall();
		}
		if (this.OnFallEventHandler != null)
		{
			this.OnFallEventHandler(this);
		}
	}

	public void OnFell()
	{
		if (this.decoratedCell != null)
		{
			this.decoratedCell.OnFell();
		}
		if (this.OnFellEventHandler != null)
		{
			this.OnFellEventHandler(this);
		}
	}

	public void SetAlternativeDeth(Vector3 dst)
	{
		if (this.OnAlternativeDethEventHandler != null)
		{
			this.OnAlternativeDethEventHandler(this, dst);
		}
	}

	public void SetNormalDeath()
	{
		if (this.decoratedCell != null)
		{
			this.decoratedCell.SetNormalDeath();
		}
		if (this.OnNormalDethEventHandler != null)
		{
			this.OnNormalDethEventHandler(this);
		}
	}

	public Block GetLastDecoratedBlock()
	{
		if (this.block == null)
		{
			return null;
		}
		Block block = this.block;
		while (block.decoratedBlock != null)
		{
			block = block.decoratedBlock;
		}
		return block;
	}

	public Block GetBlockDecorator(Block decoratedBlock)
	{
		Block block = this.block;
		// Returns the block that directly wraps the given one, or null when no block in the stack
		// wraps it. Passing null returns the bottom block.
		while (block != null && block.decoratedBlock != decoratedBlock)
		{
			block = block.decoratedBlock;
		}
		return block;
	}

	public void SetCellBlockViews()
	{
		// If any block view in the stack hides others, only the hiding views keep their first
		// child active; otherwise all views stay visible.
		bool hasHidingBlock = false;
		for (Block block = this.block; block != null; block = block.decoratedBlock)
		{
			if (block != null && block.view != null)
			{
				hasHidingBlock = (hasHidingBlock || block.view.IsHidingBlock);
			}
		}
		for (Block block = this.block; block != null; block = block.decoratedBlock)
		{
			if (block != null && block.view != null)
			{
				block.view.transform.GetChild(0).gameObject.SetActive(!hasHidingBlock || block.view.IsHidingBlock);
			}
		}
	}

	public bool ContainsBlock(BlockModel blockModel)
	{
		Block block = this.block;
		while (block != null)
		{
			if (block.blockModel.Equals(blockModel))
			{
				return true;
			}
			// Inner blocks held by each block in the stack are searched as well as the blocks
			// themselves.
			if (block.innerBlocks != null)
			{
				for (int i = 0; i < block.innerBlocks.Count; i++)
				{
					if (block.innerBlocks[i].blockModel.Equals(blockModel))
					{
						return true;
					}
				}
			}
			block = block.decoratedBlock;
		}
		return false;
	}

	public bool CanProduceBlock(BlockModel blockModel)
	{
		Block block = this.block;
		while (block != null)
		{
			if (block.CanProduceBlock(blockModel))
			{
				return true;
			}
			block = block.decoratedBlock;
		}
		return false;
	}

	public bool ContainsBlock(string blockView, bool checkLinkbit = false)
	{
		Block block = this.block;
		while (block != null)
		{
			if (block.blockModel.View == blockView)
			{
				return true;
			}
			// With checkLinkbit set, the search stops at the first block whose LinkBit differs
			// from 32767. That block itself is checked, but its inner blocks and the blocks under
			// it are not.
			if (checkLinkbit && block.blockModel.LinkBit != 32767)
			{
				break;
			}
			if (block.innerBlocks != null)
			{
				for (int i = 0; i < block.innerBlocks.Count; i++)
				{
					if (block.innerBlocks[i].blockModel.View == blockView)
					{
						return true;
					}
				}
			}
			block = block.decoratedBlock;
		}
		return false;
	}

	public bool ContainsBlock(int id, bool checkLinkbit = false)
	{
		Block block = this.block;
		while (block != null)
		{
			if (block.blockModel.Id == id)
			{
				return true;
			}
			if (checkLinkbit && block.blockModel.LinkBit != 32767)
			{
				break;
			}
			if (block.innerBlocks != null)
			{
				for (int i = 0; i < block.innerBlocks.Count; i++)
				{
					if (block.innerBlocks[i].blockModel.Id == id)
					{
						return true;
					}
				}
			}
			block = block.decoratedBlock;
		}
		return false;
	}

	private void OnDestroyCellEvent(Cell cell)
	{
		cell.DamageEventHandler -= this.OnDestroyCellEvent;
		// The layer below the destroyed one takes its place, or the chain ends here when there is
		// none.
		if (this.decoratedCell.decoratedCell != null)
		{
			this.SetDecoratedCell(this.decoratedCell.decoratedCell);
		}
		else
		{
			this.SetDecoratedCell(null);
		}
	}

	protected virtual void OnDestroyThis()
	{
		if (this.DestroyEventHandler != null)
		{
			this.DestroyEventHandler(this);
		}
	}

	protected virtual void OnDamage()
	{
		if (this.DamageEventHandler != null)
		{
			this.DamageEventHandler(this);
		}
	}

	protected virtual void Awake()
	{
		this.RegisterComponents();
	}

	protected virtual void RegisterComponents()
	{
	}

	protected virtual void OnDisable()
	{
		if (this.decoratedCell != null)
		{
			this.decoratedCell.DestroyEventHandler -= this.OnDestroyCellEvent;
			this.decoratedCell = null;
		}
		// Disabling drops the link to the decorated layer and the block, and still reports the
		// removed block so listeners can react.
		if (this.block != null)
		{
			Block block = this.block;
			this.block = null;
			if (this.BlockChanged != null)
			{
				this.BlockChanged(this, block);
			}
			this.SetCellBlockViews();
		}
	}

	/// <summary>
	/// Direction bit flags: anywhere is 15, the OR of up 1, right 2, down 4 and left 8.
	/// </summary>
	public const int nowhere = 0;

	public const int up = 1;

	public const int right = 2;

	public const int down = 4;

	public const int left = 8;

	public const int anywhere = 15;

	[NonSerialized]
	public CellModel cellModel;

	[NonSerialized]
	public CellView view;

	[NonSerialized]
	public Cell decoratedCell;

	[NonSerialized]
	public CellPosition cellPosition;

	[NonSerialized]
	public Block block;

	[NonSerialized]
	public int lifeCount;

	private int lockBit;
}
