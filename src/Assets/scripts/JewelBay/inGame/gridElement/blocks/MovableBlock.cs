/*
 * Moves this block to a randomly chosen grid cell at a fixed period of finished player steps.
 * setBlockModel turns the view list and masks into candidate block models and reads the model's
 * Direction bitmask into neighbour offsets. BankChanged then resolves those models into the id set
 * of blocks this block may land on. When the bank is not loaded yet, Start defers that work until
 * the provider reports a change. After each grid-modifying step of an unfinished game,
 * OnFinishStepEvent counts steps and calls ApplyMoving on every Period-th step. ApplyMoving moves
 * the block onto a random cell holding a valid block, and MoveBlock swaps the block stacks and
 * raises MoveAction.
 */
namespace Assets.scripts.JewelBay.inGame.gridElement.blocks
{
  using System;
  using System.Collections.Generic;
  using Assets.Modules.utils;
  using Assets.Modules.utils.singletone;
  using Assets.scripts.inGame;
  using Assets.scripts.inGame.InGameCycleController;
  using Assets.scripts.JewelBay.Helpers;
  using Assets.Scripts.inGame.grid;
  using UnityEngine;

  public class MovableBlock : Block
  {
    /// <summary>
    /// View names that FillSupportedMovableBlocks resolves into block models; with the comparison
    /// masks they decide which block ids count as landing targets.
    /// </summary>
    [SerializeField]
    private List<string> supportedMovableBlocksViews;

    public List<BlockModelComparsionMaskProvider> _blockModelComparsionMasks;
    public GridOperationsHelper _gridOperations;
    public float _animationDuration = 0.5f;

    [NonSerialized]
    public CellPosition previousCellPosition;

    /// <summary>
    /// Cleared on every counted finished step, and seeded with the start cell when a move is
    /// attempted; Path hands out a copy, so callers cannot change it.
    /// </summary>
    protected List<CellPosition> _path = new List<CellPosition>();
    /// <summary>
    /// Counts finished steps since the last move; it is wrapped by Period before use, so a move
    /// happens only when it is 0.
    /// </summary>
    protected int _stepCounter;
    protected MovableBlockModel _movableBlockModel;
    /// <summary>
    /// Ids of the blocks this block may land on, rebuilt by BankChanged; ValidateStep and
    /// ApplyMoving both read it.
    /// </summary>
    protected HashSet<int> _validMovableBlocksIds = new HashSet<int>();
    protected List<Vector2> _availableDirections = new List<Vector2>();
    protected List<BlockModel> _supportedMovableBlocks = new List<BlockModel>();

    public event Action<MovableBlock, CellPosition, CellPosition> MoveAction;

    public int MinimumSpeed { get; set; }

    public int MaximumSpeed { get; set; }

    public int Speed { get; set; }

    public int Period { get; set; }

    public int Direction { get; set; }

    public bool IsReplaced { get; set; }

    /// <summary>
    /// Each access looks the controller up again through SceneComponentProvider and hard-casts it
    /// to ShuffleInGameCycleController.
    /// </summary>
    protected AbstractInGameCycleController _inGameCycleController
    {
      get
      {
        return (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
      }
    }

    public InGameGrid _grid
    {
      get
      {
        return (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid));
      }
    }

    public ModelBankProvider _blocksModelBankProvider
    {
      get
      {
        return (BlockModelBankProvider)SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider));
      }
    }

    public List<CellPosition> Path
    {
      get
      {
        return new List<CellPosition>(this._path);
      }
    }

    /// <summary>
    /// Each key is one bit of the model's Direction mask, mapped to a (column, row) offset of a
    /// neighbour. Direction 10 (2 | 8) enables (0, 1) and (1, 0), and 255 enables all eight.
    /// </summary>
    public Dictionary<int, Vector2> Directions = new Dictionary<int, Vector2>()
    {
      {
        1,
        new Vector2(-1f, 1f)
      },
      {
        2,
        new Vector2(0.0f, 1f)
      },
      {
        4,
        new Vector2(1f, 1f)
      },
      {
        8,
        new Vector2(1f, 0.0f)
      },
      {
        16,
        new Vector2(1f, -1f)
      },
      {
        32,
        new Vector2(0.0f, -1f)
      },
      {
        64,
        new Vector2(-1f, -1f)
      },
      {
        128,
        new Vector2(-1f, 0.0f)
      }
    };

    /// <summary>
    /// Order matters here. Supported models and _movableBlockModel must both be set before
    /// BankChanged runs, because BankChanged returns early while the model is null and has no
    /// models to match without the first.
    /// </summary>
    public override void setBlockModel(BlockModel blockModel)
    {
      base.setBlockModel(blockModel);

      this.FillSupportedMovableBlocks();

      this._movableBlockModel = blockModel as MovableBlockModel;
      this.Direction = this._movableBlockModel.Direction;
      this.MaximumSpeed = this._movableBlockModel.MaxSpeed;
      this.MinimumSpeed = this._movableBlockModel.MinSpeed;
      this.Period = this._movableBlockModel.Period;
      this.IsReplaced = this._movableBlockModel.IsReplaced;

      this._availableDirections.Clear();
      foreach (KeyValuePair<int, Vector2> keyValuePair in this.Directions)
      {
        // An offset is kept only when its bit is fully set in the mask. For example, mask 6 keeps
        // keys 2 and 4 but drops 1.
        if ((this._movableBlockModel.Direction & keyValuePair.Key) == keyValuePair.Key)
        {
          this._availableDirections.Add(keyValuePair.Value);
        }
      }

      // Fills the valid ids now that the model is known; while the bank is still unloaded this
      // returns early and Start's subscription fills them later.
      this.BankChanged(_blocksModelBankProvider, null);
    }

    protected void FillSupportedMovableBlocks()
    {
      BlockModelBank blockModelBank = this._inGameCycleController.BlockModelBank;
      // Walks the serialized views from last to first, so the resolved models end up in reverse
      // order; the list is appended to without being cleared first.
      for (int i = this.supportedMovableBlocksViews.Count - 1; i >= 0; --i)
      {
        BlockModel blockModel = blockModelBank.GetModelByView(this.supportedMovableBlocksViews[i]);
        this._supportedMovableBlocks.Add(blockModel);
      }
    }

    protected virtual void Start()
    {
      // Every finished step drives movement, so the subscription is made once the object starts
      // and removed in OnDestroy.
      this._inGameCycleController.FinishStepEvent += new Action<AbstractInGameCycleController.UserIntervention>(this.OnFinishStepEvent);

      // If the bank is not loaded yet, id resolution waits for the provider's change event;
      // otherwise it runs at once.
      if (this._blocksModelBankProvider.modelBank == null)
      {
        this._blocksModelBankProvider.modelBankChangedEvent += new Action<ModelBankProvider, ModelBank>(this.BankChanged);
      }
      else
      {
        this.BankChanged(this._blocksModelBankProvider, null);
      }
    }

    protected virtual void OnDestroy()
    {
      if (this._blocksModelBankProvider != null)
      {
        this._blocksModelBankProvider.modelBankChangedEvent -= new Action<ModelBankProvider, ModelBank>(this.BankChanged);
      }

      if (this._inGameCycleController != null)
      {
        this._inGameCycleController.FinishStepEvent -= new Action<AbstractInGameCycleController.UserIntervention>(this.OnFinishStepEvent);
      }
    }

    /// <summary>
    /// The modelBank argument is ignored; the bank is read from the provider instead, which also
    /// lets setBlockModel and Start call this with null.
    /// </summary>
    protected virtual void BankChanged(ModelBankProvider modelBankProvider, ModelBank modelBank)
    {
      if (modelBankProvider == null || modelBankProvider.modelBank == null || this._movableBlockModel == null)
      {
        return;
      }

      BlockModelBank blockModelBank = modelBankProvider.modelBank as BlockModelBank;
      this._validMovableBlocksIds.Clear();
      // Replaces the id set with the ids from the bank that match the supported models under the
      // comparison masks.
      this._validMovableBlocksIds =
          GridOperationsHelper.GetBlocksByMask(
              blockModelBank,
              this._supportedMovableBlocks,
              this._blockModelComparsionMasks);
    }

    /// <summary>
    /// Only steps that modified the grid while the game result is still unknown are counted, and a
    /// missing or locked cell skips the step without counting it.
    /// </summary>
    protected virtual void OnFinishStepEvent(AbstractInGameCycleController.UserIntervention intervention)
    {
      if (this._inGameCycleController.CurrentGameResult != AbstractInGameCycleController.GameResult.unknown || intervention != AbstractInGameCycleController.UserIntervention.gridModification)
      {
        return;
      }

      if (cellPosition == null || cellPosition.IsLock)
      {
        return;
      }

      this._path.Clear();
      // Wraps the counter by Period. With Period 3 the counter goes 0 (move), 1, 2, then 3 % 3 = 0
      // (move) again. Period 0 resets it to 0 each time, so the block moves on every step.
      this._stepCounter = this.Period == 0 ? 0 : this._stepCounter % this.Period;

      if (this._stepCounter == 0)
      {
        this.ApplyMoving();
      }

      ++this._stepCounter;
    }

    /// <summary>
    /// Records the start cell, then collects every cell whose blocks match the valid ids. Its own
    /// cell is removed, so the block never picks itself; when nothing is left, the block stays and
    /// Path holds only the start cell.
    /// </summary>
    protected virtual void ApplyMoving()
    {
      this.previousCellPosition = this.cellPosition;
      this._path.Add(this.cellPosition);

      HashSet<CellPosition> cellPositionsByBlocksIds =
          GridOperationsHelper.GetCellPositionsByBlocksIds(this._grid, this._validMovableBlocksIds, false);
      cellPositionsByBlocksIds.Remove(this.cellPosition);

      if (cellPositionsByBlocksIds.Count == 0)
      {
        return;
      }

      CellPosition[] cellPositionArray = new CellPosition[cellPositionsByBlocksIds.Count];
      cellPositionsByBlocksIds.CopyTo(cellPositionArray);

      // Picks one target uniformly from a copied array and moves the whole stack rooted at this
      // cell's top block, with this block as the mover.
      CellPosition randomCellPosition =
          CDRandom.GetRandomElements<CellPosition>(1, cellPositionArray)[0];
      this.MoveBlock(this.cellPosition, randomCellPosition, this.cellPosition.cell.block, this);
    }

    /// <summary>
    /// The integer Random.Range excludes its upper bound, so the +1 makes MaximumSpeed reachable:
    /// min 1, max 3 yields 1, 2 or 3.
    /// </summary>
    protected virtual int RollSpeed()
    {
      return UnityEngine.Random.Range(MinimumSpeed, MaximumSpeed + 1);
    }

    /// <summary>
    /// Tries the enabled directions in random order without repeats and returns the first neighbour
    /// that passes ValidateStep. It returns the input cell when no direction is enabled, the cell
    /// is not operable, or every neighbour fails.
    /// </summary>
    protected virtual CellPosition CalculateStep(CellPosition cellPosition)
    {
      List<Vector2> directionsToTry = new List<Vector2>(this._availableDirections);
      if (directionsToTry.Count == 0 || !GridOperationsHelper.IsOperableCellPosition(cellPosition))
      {
        return cellPosition;
      }

      do
      {
        int index = UnityEngine.Random.Range(0, directionsToTry.Count);
        Vector2 stepOffset = directionsToTry[index];
        // Offsets are applied to sector-local coordinates; a null result from the grid counts as a
        // blocked direction.
        CellPosition nextCellPosition = this._grid[cellPosition.currentSectorLocalCol + (int)stepOffset.x, cellPosition.currentSectorLocalRow + (int)stepOffset.y];
        if (nextCellPosition != null && this.ValidateStep(nextCellPosition))
        {
          return nextCellPosition;
        }

        directionsToTry.Remove(stepOffset);
      } while (directionsToTry.Count > 0);

      return cellPosition;
    }

    /// <summary>
    /// With checkTopBlock, only the top block's id must be valid; without it, the decorator chain
    /// is walked downward and any valid block in the stack is enough.
    /// </summary>
    protected virtual bool ValidateStep(CellPosition cellPosition, bool checkTopBlock = true)
    {
      if (cellPosition == null || cellPosition.cell == null || cellPosition.cell.block == null)
      {
        return false;
      }

      if (checkTopBlock)
      {
        return this._validMovableBlocksIds.Contains(cellPosition.cell.block.blockModel.Id);
      }

      for (Block block = cellPosition.cell.block; block != null; block = block.decoratedBlock)
      {
        if (this._validMovableBlocksIds.Contains(block.blockModel.Id))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Moves movableBlock from source to target. The blocks it decorated stay in the source cell,
    /// and whatever sat in the target becomes decorated beneath it.
    /// </summary>
    protected void MoveBlock(
      CellPosition sourceCellPosition,
      CellPosition targetceCellPosition,
      Block rootBlock,
      Block movableBlock)
    {
      if (sourceCellPosition == null || targetceCellPosition == null)
      {
        return;
      }

      // For a replacing block the target's stack is cleared first, so nothing from the target ends
      // up decorated under the mover.
      if (IsReplaced)
      {
        GridOperationsHelper.CleanUpBlockStack(targetceCellPosition);
      }
      
      // Both cells stay locked while the stacks are rewired and MoveAction handlers run, then both
      // are unlocked.
      sourceCellPosition.IsLock = true;
      targetceCellPosition.IsLock = true;

      // Detaching the mover's decorated block and putting it back in the source cell leaves the
      // lower layers in place.
      Block decoratedBlock = movableBlock.setDecoratedBlock(null);
      sourceCellPosition.cell.SetBlock(decoratedBlock);

      // SetBlock returns the target's previous block, which the mover now decorates.
      Block replacedBlock = targetceCellPosition.cell.SetBlock(rootBlock);
      movableBlock.setDecoratedBlock(replacedBlock);

      OnMoveActionTrigger(sourceCellPosition, targetceCellPosition);

      sourceCellPosition.IsLock = false;
      targetceCellPosition.IsLock = false;
    }

    private void OnMoveActionTrigger(CellPosition sourceCellPosition, CellPosition targetcelCellPosition)
    {
      if (MoveAction == null)
      {
        return;
      }
      MoveAction.Invoke(this, sourceCellPosition, targetcelCellPosition);
    }
  }
}
