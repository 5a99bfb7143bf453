/*
 * Bomb block with a deferred self-destruction. The first damage makes it immune, locks its cell
 * and waits for the grid to report every cell unlocked, then for the next collapse iteration to
 * finish, and only then damages its own cell. Separately, StartVaccum locks the cells within
 * radius and tweens the matching coloured blocks toward the bomb. DamageAllAround then unlocks and
 * damages those cells in one batch. It does nothing unless StartVaccum ran first.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;

public class VacuumBombBlock : MagicCandyBlock 
{
    public const float SOLVE_COLLAPSE_DELAY_DELTA = -0.25f;

    protected bool _tempImmortality;
    protected bool _isAnimating;
    protected CellPosition _lastCellPos;
    protected List<CellPosition> _cellsAround;
    private bool isLocked;

    /// <summary>
    /// Only blocks whose model View is in this list are pulled into the vortex. Other occupied
    /// cells in the radius are still locked and damaged.
    /// </summary>
    protected string[] blocksForVacuum = new string[]
    {
        "redBlock", "blueBlock", "cyanBlock", "greenBlock", "purpleBlock", "yellowBlock"
    };

    /// <summary>
    /// Falls back to the last stored cell when the block currently has no cellPosition.
    /// </summary>
    protected CellPosition currentCellPosition
    {
        get
        {            
            CellPosition curCell = this.cellPosition;
            if (curCell == null)
            {
                curCell = _lastCellPos;
            }
            
            return curCell;
        }
    }

    public int radius { get; set; }



    /// <summary>
    /// Scans a square of side 2 * radius + 1 in current-sector local coordinates and excludes the
    /// start cell. Positions the grid returns as null, or that have no cell, are skipped, and cells
    /// without a block are skipped unless evenEmpty is set. Radius 1 gives up to 8 cells and radius
    /// 0 gives none. A negative radius returns an empty list with a warning.
    /// </summary>
    public static List<CellPosition> getCellPositionInRadius(InGameGrid grid, CellPosition startCellPos, int radius, bool evenEmpty)
    {

        List<CellPosition> retValue = new List<CellPosition>();
        if (radius < 0)
        {
            UnityEngine.Debug.LogWarning(string.Format("bad radius {0}!", radius));
            return retValue;
        }

        HashSet<CellPosition> bufferList = new HashSet<CellPosition>();
        for (int i = startCellPos.currentSectorLocalCol - radius; i <= startCellPos.currentSectorLocalCol + radius; i++)
        {
            for (int j = startCellPos.currentSectorLocalRow - radius; j <= startCellPos.currentSectorLocalRow + radius; j++)
            {
                CellPosition cPos = grid[i, j];
                
                if (cPos != null && cPos != startCellPos && cPos.cell != null)
                {
                    if (cPos.cell.block != null || evenEmpty)
                    {
                        bufferList.Add(cPos);
                    }
                }
                    
            }
        }
        retValue.AddRange(bufferList);

        return retValue;
    }

    public void WaitForCollapseFinish()
    {
    }

    /// <summary>
    /// isLocked makes sure only a lock that LockSelf actually placed is cleared.
    /// </summary>
    public void UnlockSelf()
    {
        if (!isLocked)
            return;
        
        _lastCellPos.IsLock = false;
        isLocked = false;
    }
    
    /// <summary>
    /// When the block has no position, nothing is locked and isLocked stays false.
    /// </summary>
    public void LockSelf()
    {
        _lastCellPos = currentCellPosition;
        if (_lastCellPos == null)
            return;
        
        isLocked = true;
        _lastCellPos.IsLock = true;
    }
    
    /// <summary>
    /// Clears all runtime state and unsubscribes both handlers, so a pending grid or collapse event
    /// cannot damage this block later. Removing a handler that was never added has no effect.
    /// </summary>
    public void PreDestroy()
    {
        UnlockSelf();
        
        _tempImmortality = false;
        _isAnimating = false;
        _lastCellPos = null;
        _cellsAround = null;
        isLocked = false;

        MagicCandyBlock.ingameCycleController.CollapseSolver.CollapseIterationFinished -= OnCollapseFinished;
        MagicCandyBlock.ingameCycleController.Grid.allCellPositionsUnlockedEvent -= OnAllCellPositionsUnlockedEvent;
    }

    public void StartVaccum(float duration)
    {
        CellPosition curCell = currentCellPosition;
        if (curCell == null)
        {
            UnityEngine.Debug.LogError("bomb position is null");
            return;
        }

        _isAnimating = true;
        
        // Passing evenEmpty = true means empty cells in the radius are locked too.
        _cellsAround = getCellPositionInRadius(MagicCandyBlock.ingameCycleController.Grid, curCell, radius, true);
        List<GameObject> objectsForVortex = new List<GameObject>();
        for (int i = 0; i < _cellsAround.Count; i++)
        {
            _cellsAround[i].IsLock = true;
            if (_cellsAround[i].cell.block != null && CanVacuumBlock(_cellsAround[i].cell.block))
            {
                objectsForVortex.Add(_cellsAround[i].cell.block.gameObject);
                // Pulled blocks die without their own explosion or death animation.
                _cellsAround[i].cell.block.view.UseExplosionsOnDeath = false;
                _cellsAround[i].cell.block.view.UseAnimationOnDeath = false;
            }
        }

        _lastCellPos = curCell;

        if (objectsForVortex != null && objectsForVortex.Count > 0)
            TweenVortex.SimpleVortex(objectsForVortex.ToArray(), base.gameObject, duration, 3f, true);
        
    }

    public void DamageAllAround()
    {
        if (_cellsAround == null)
            return;
        
        CellPositionDamagingControllerFactory cpDmgFactory = (CellPositionDamagingControllerFactory)SceneComponentProvider.GetComponent(typeof(CellPositionDamagingControllerFactory));
        // All cells are unlocked, then damaged in one batch. _cellsAround is cleared before
        // Damage, so a second call returns at the top.
        CellPositionDamagingController cpDmgController = cpDmgFactory.CreateCellPositionDamagingController(DamageType.Elements, 0);

        for (int i = 0; i < _cellsAround.Count; i++)
        {
            _cellsAround[i].IsLock = false;
            cpDmgController.AddCellPos(_cellsAround[i], false);
        }

        _cellsAround = null;
        cpDmgController.Damage();
        UnlockSelf();
    }

    /// <summary>
    /// The first hit sets _tempImmortality, so later hits return false until OnCollapseFinished
    /// clears it. The block's link bit is zeroed, and makeCarpet is always passed to the base as
    /// false.
    /// </summary>
    public override bool damage(DamageType dmgType, bool makeCarpet = false)
    {
        if (_tempImmortality)
        {
            return false;
        }

        _tempImmortality = true;
        _linkBit = 0;
        _isAnimating = true;

        LockSelf();
        MagicCandyBlock.ingameCycleController.Grid.allCellPositionsUnlockedEvent += OnAllCellPositionsUnlockedEvent;

        return base.damage(dmgType, false); 
    }

    /// <summary>
    /// Resets the per-use state after the patches, so a block given a model starts unlocked with no
    /// pending cells.
    /// </summary>
    public override void setBlockModel(BlockModel blockModel)
    {
        base.setBlockModel(blockModel);
        var model = (BombBlockModel)blockModel;
        radius = model.Radius;

        ApplySomePatches();

        _tempImmortality = false;
        _isAnimating = false;
        _lastCellPos = null;
        _cellsAround = null;
        isLocked = false;
    }
    
    /// <summary>
    /// Returns null instead of a list of cells.
    /// </summary>
    public override List<CellPosition> GetAffectedCellPositions(InGameGrid grid, CellPosition myCellPos)
    {
        return null;
    }   

    /// <summary>
    /// Stage one of the deferred self-damage: after every cell is unlocked, the block waits for the
    /// end of the next collapse iteration.
    /// </summary>
    protected void OnAllCellPositionsUnlockedEvent()
    {
        MagicCandyBlock.ingameCycleController.Grid.allCellPositionsUnlockedEvent -= OnAllCellPositionsUnlockedEvent;
        MagicCandyBlock.ingameCycleController.CollapseSolver.CollapseIterationFinished += OnCollapseFinished; 
    }

    protected void OnCollapseFinished(object sender, CollapseSolver.CollapseSolverEventArgs e)
    {        
        _tempImmortality = false;
        _isAnimating = false;
        
        MagicCandyBlock.ingameCycleController.CollapseSolver.CollapseIterationFinished -= OnCollapseFinished;
        DamageSelf();
    }

    /// <summary>
    /// If the block has no cell yet, the call retries every 0.1 seconds until it has one, then
    /// damages that cell.
    /// </summary>
    private void DamageSelf()
    {
        _lastCellPos = this.cellPosition;
        
        if (_lastCellPos == null)
        {
            CoroutineRunner.Instance.DelayedCall(DamageSelf, 0.1f);
            return;
        }
        CellPositionDamagingControllerFactory cpDmgFactory = (CellPositionDamagingControllerFactory)SceneComponentProvider.GetComponent(typeof(CellPositionDamagingControllerFactory));
        CellPositionDamagingController cpDmgController = cpDmgFactory.CreateCellPositionDamagingController(DamageType.Elements, 0);
        cpDmgController.AddCellPos(_lastCellPos, false);
        cpDmgController.Damage();
    }
    
    /// <summary>
    /// A radius of 0 becomes 1 and lifeCount is forced to 1, so isDamagable always ends up true.
    /// </summary>
    protected virtual void ApplySomePatches()
    {
        if (radius == 0)
            radius = 1;
        if (lifeCount != 1)
            lifeCount = 1;
        
        isDamagable = lifeCount > 0;
    }
    /// <summary>
    /// Blocks are compared by their model's View string against blocksForVacuum.
    /// </summary>
    protected bool CanVacuumBlock(Block b)
    {
        for (int i = 0; i < blocksForVacuum.Length; i++)
        {
            if (b.blockModel.View == blocksForVacuum[i])
                return true;
        }
        return false;
    }
}
