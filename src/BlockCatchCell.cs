/*
 * A cell that destroys any block whose model Id matches its target Id once that block rests at the
 * cell's position. It watches the position for the cell being replaced and the current cell for
 * block changes. A matching block that is falling or being interacted with is destroyed only after
 * it lands or the interaction ends. Destroying a block locks the position and unlocks it 0.25
 * seconds later. setCellPos must be called to set up these subscriptions and to turn the view to
 * match gravity.
 */
using System.Collections;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

public class BlockCatchCell : Cell
{
    /// <summary>
    /// Compared with blockModel.Id in CheckBlock.
    /// </summary>
    private int targetBlockModelId;

    private Cell subscribedCell;

    public AbstractInGameCycleController inGame
    {
        get { return (BaseInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));}
    }

    public override void SetCellModel(CellModel cellModel)
    {
        base.SetCellModel(cellModel);
        BlockCatchCellModel bcM = (BlockCatchCellModel)cellModel;
        targetBlockModelId = bcM.TargetBlock;
        // Sets the view name on the passed model itself, so the model is changed as well.
        cellModel.View = "blockCatchCellView";
    }

    public override Block SetBlock(Block block, float? animDuration, bool? rightTween = default(bool?))
    {
        Block bBlock = base.SetBlock(block, animDuration);

        // A matching block is handled at once here, whereas tryToKill waits a frame before
        // destroying it.
        if (CheckBlock() && cellPosition != null)
        {
            if (cellPosition.cell.block.isCollapsing)
            {
                cellPosition.cell.block.onFellEventHandler += OnThisBlockFell;
            }
            else if (cellPosition.cell.block.IsBeingInteractedWith)
                cellPosition.cell.block.InteractionWithBlockChanged += OnBlockInteractionChanged;
            else
                DestroyTargetBlock();
        }

        // The block returned by base.SetBlock loses both handlers, so a later fall or end of
        // interaction on it no longer reaches this cell.
        if (bBlock != null)
        {
            bBlock.onFellEventHandler -= OnThisBlockFell;
            bBlock.InteractionWithBlockChanged -= OnBlockInteractionChanged;
        }
        return bBlock;
    }

    public void setCellPos(CellPosition cp)
    {
        cellPosition = cp;
        cp.CellChanged += OnCellChangedEvent;

        subscribedCell = cp.cell;
        subscribedCell.BlockChanged += OnBlockEventChanged;

        // Down keeps the current rotation. Up turns the view 180 degrees around z, Left turns it
        // -90 and Right turns it 90.
        switch (cellPosition.gravityDir)
        {
            case (int)CellPosition.GravityDir.Down:
                break;
            case (int)CellPosition.GravityDir.Up:
                transform.localEulerAngles = new Vector3(0, 0, 180);
                break;
            case (int)CellPosition.GravityDir.Left:
                transform.localEulerAngles = new Vector3(0, 0, -90);
                break;
            case (int)CellPosition.GravityDir.Right:
                transform.localEulerAngles = new Vector3(0, 0, 90);
                break;
            default:
                break;
        }
    }

    private void tryToKill()
    {
        // A falling block is destroyed once it lands, and a block in interaction once the
        // interaction ends. Otherwise destruction waits one frame.
        if (cellPosition.cell.block.isCollapsing)
        {
            cellPosition.cell.block.onFellEventHandler += OnThisBlockFell;
        }
        else if (cellPosition.cell.block.IsBeingInteractedWith)
            cellPosition.cell.block.InteractionWithBlockChanged += OnBlockInteractionChanged;
        else
            CoroutineRunner.Instance.WaitFewFramesAndDo(DestroyTargetBlock, 1);
    }

    #region handlers

    private void OnBlockEventChanged(Cell arg1, Block arg2)
    {
        if (CheckBlock())
        {
            tryToKill();
        }
    }

    private void OnCellChangedEvent(CellPosition arg1, Cell arg2)
    {
        if (subscribedCell != null)
        {
            subscribedCell.BlockChanged -= OnBlockEventChanged;
        }

        // The BlockChanged subscription follows the position to its new cell. A null cell leaves
        // no subscription.
        subscribedCell = arg2;

        if (arg2 == null) return;

        subscribedCell.BlockChanged += OnBlockEventChanged;
        
        if (CheckBlock() && cellPosition != null)
        {
            if (cellPosition.cell.block.isCollapsing)
            {
                cellPosition.cell.block.onFellEventHandler += OnThisBlockFell;
            }
            else if (cellPosition.cell.block.IsBeingInteractedWith)
                cellPosition.cell.block.InteractionWithBlockChanged += OnBlockInteractionChanged;
            else
                DestroyTargetBlock();
        }
    }

    protected void OnThisBlockFell(Block b)
    {
        b.onFellEventHandler -= OnThisBlockFell;
        DestroyTargetBlock();
    }

    protected void OnBlockInteractionChanged(Block b, bool interaction)
    {
        // Only the end of an interaction destroys the block. A true value is logged, and the
        // handler stays subscribed.
        if(interaction)
        {
            Debug.LogError("Ну ебана");
            return;
        }
        b.InteractionWithBlockChanged -= OnBlockInteractionChanged;
        DestroyTargetBlock();
    }

    #endregion

    protected override void OnDisable()
    {
        // Removes this cell's handlers from the block now at the position.
        if (cellPosition != null && cellPosition.cell != null && cellPosition.cell.block != null)
        {
            cellPosition.cell.block.onFellEventHandler -= OnThisBlockFell;
            cellPosition.cell.block.InteractionWithBlockChanged -=OnBlockInteractionChanged;
        }
        base.OnDisable();
    }

    private void DestroyTargetBlock()
    {
        try
        {
            // Checked again because the block may have changed while waiting for a fall or for an
            // interaction to end.
            if (CheckBlock())
            {
                cellPosition.IsLock = true;
                cellPosition.cell.block.destroySelf(false);
                StartCoroutine(WaitAndUnlockCellPos(cellPosition, 0.25f));
            }
        }
        catch
        {
            // If destroying throws, the position is unlocked at once instead of after the delay.
            cellPosition.IsLock = false;
        }
    }

    IEnumerator WaitAndUnlockCellPos(CellPosition cp, float t)
    {
        yield return new WaitForSeconds(t);
        cp.IsLock = false;
    }

    private bool CheckBlock()
    {
        return cellPosition != null && cellPosition.cell != null && cellPosition.cell.block != null &&
               cellPosition.cell.block.blockModel.Id == targetBlockModelId;
    }
}
