/*
 * Bomb block that damages the cells around it ring by ring, with ring i waiting on its own entry
 * in delays. GetDmgCellPositions locks the ring cells and starts coroutines that damage each ring
 * through the DamagingManager, unlock the cells and force-destroy the bomb.
 * GetInternalSubCellPosDmgController instead returns one composite controller built from a
 * controller per ring plus one for alternative-death blocks. Both paths may place a carpet, give
 * hit blocks the bomb's deathColor and raise their sprite order per ring. The Radius property,
 * used for affected-cell queries, is zeroed while a combo holds the bomb and restored afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.scripts.inGame;
using Assets.scripts.inGame.grid;
using Assets.scripts.inGame.blockChain;
using Damaging;
using Assets.modules.Sounds;
using System;
using Assets.Modules.utils;
using Assets.Scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame.shuffle.shuffleCombo;

public class BombBlock : MagicCandyBlock
{
    /// <summary>
    /// radius is the serialized ring count used by both damage paths and by OnValidate to size
    /// delays; it is separate from the Radius property.
    /// </summary>
    [Header("Поля Бомбы")]
    public int radius;
    /// <summary>
    /// Copied to lifeCount on model assignment; a value of 0 or less leaves the bomb
    /// non-damageable.
    /// </summary>
    public int startingLifeCount;
    /// <summary>
    /// When set, both damage paths drop ring cells whose combined row and column offset exceeds
    /// radius + 1.
    /// </summary>
    public bool isRadiusRound = false;
    /// <summary>
    /// Seconds per ring, at index i - 1 for ring i; both damage paths read radius entries, and
    /// OnValidate keeps the length in step in the editor.
    /// </summary>
    public float[] delays = null;

    /// <summary>
    /// PrepareForCombo sets this to 0 and RestoreAfterCombo sets it back to the serialized radius,
    /// whatever the model held.
    /// </summary>
    public virtual int Radius{
        get;
        set;
    }

    public override void PrepareForCombo(AbstractShuffleCombo combo)
    {
        base.PrepareForCombo(combo);
        Radius = 0;
    }

    public override void RestoreAfterCombo(AbstractShuffleCombo combo, bool success)
    {
        base.RestoreAfterCombo(combo, success);
        Radius = radius;
    }

    /// <summary>
    /// The model's Radius is applied first, but in this class ApplySomePatches then overwrites
    /// Radius with the serialized radius; shuffleCell is cleared afterwards.
    /// </summary>
    public override void setBlockModel(BlockModel blockModel)
    {
        base.setBlockModel(blockModel);
        BombBlockModel bombModel = blockModel as BombBlockModel;
        if (bombModel != null)
        {
            Radius = bombModel.Radius;
        }

        ApplySomePatches();

        shuffleCell = null;
    }

    public override List<CellPosition> GetAffectedCellPositions(global::Assets.Scripts.inGame.grid.InGameGrid grid, CellPosition myCellPos)
    {
        List<CellPosition> affectedCellPositions = base.GetAffectedCellPositions(grid, myCellPos);

        affectedCellPositions.AddRange(grid.GetCellPositionInRadius(myCellPos, Radius));

        return affectedCellPositions;
    }

    /// <summary>
    /// Resets Radius and lifeCount from the serialized fields; the bomb is damageable only while
    /// lifeCount is above 0.
    /// </summary>
    protected virtual void ApplySomePatches() {
        Radius = radius;
        lifeCount = startingLifeCount;
        isDamagable = lifeCount > 0;
    }
    /// <summary>
    /// A true makeCarpet skips the search. Otherwise it walks the decoratedCell chain of this cell,
    /// and then of shuffleCell if set, looking for the carpetCell type. Any hit makes
    /// TryGenerateCarpet run on cellPos, and the returned flag tells the caller whether a carpet
    /// was requested.
    /// </summary>
    protected bool CheckForCarpet(CellPosition cellPos, bool makeCarpet)
    {
        Cell cell = cellPos.cell;
        bool needToPlaceCarpet = makeCarpet;
        if (!needToPlaceCarpet)
        {
            while (cell != null)
            {
                if (cell.cellModel.Type == "carpetCell")
                {
                    needToPlaceCarpet = true;
                    break;
                }
                cell = cell.decoratedCell;
            }

            if (shuffleCell != null)
            {
                cell = shuffleCell.cell;
                while (cell != null)
                {
                    if (cell.cellModel.Type == "carpetCell")
                    {
                        needToPlaceCarpet = true;
                        break;
                    }
                    cell = cell.decoratedCell;
                }
            }
        }
        
        if (needToPlaceCarpet)
        {
            cellPos.TryGenerateCarpet();
        }

        return needToPlaceCarpet;
    }

    public override List<CellPosition> GetDmgCellPositions(CellPosition myCellPos, bool makeCarpet, DamageType damageSourceType)
    {
        // The carpet decision is stored for DelayedDamage, which runs later.
        delayedCarpet = CheckForCarpet(myCellPos, makeCarpet);

        // A non-empty list means the rings were already collected and the coroutine started, so a
        // repeat call does nothing more.
        if (delayedDamageCellPositions.Count > 0)
        {
            return null;
        }
        
        // Covers rings 1 to radius; each cell is recorded and locked until DelayedDamage ends.
        for (int i = 1; i<=radius; i++)
        {
            List<CellPosition> cellPositions = ingameCycleController.Grid.GetCellPositionInRadiusFixed(myCellPos, i);
            if (cellPositions != null)
            {
                if (isRadiusRound)
                {
                    // With radius 2, an offset of 2 columns and 1 row sums to 3 and is kept, while
                    // 2 and 2 sums to 4 and is skipped. The limit uses the full radius, not the
                    // ring number.
                    for (int j = 0; j < cellPositions.Count; j++)
                    {
                        //просто ромб, без округлений.
                        if (Mathf.Abs(cellPositions[j].currentSectorLocalCol - myCellPos.currentSectorLocalCol) + Mathf.Abs(cellPositions[j].currentSectorLocalRow - myCellPos.currentSectorLocalRow) > radius + 1)
                        {
                            continue;
                        }


                        delayedDamageCellPositions.Add(cellPositions[j]);
                        cellPositions[j].IsLock = true;
                    }
                }
                else
                {
                    for (int j = cellPositions.Count - 1; j >= 0; j--)
                    {
                        delayedDamageCellPositions.Add(cellPositions[j]);
                        cellPositions[j].IsLock = true;
                    }
                }
            }
        }

        // Returns null in both branches; the damage itself comes from the coroutine.
        StartCoroutine(WaitToApplyDelayerDamage());

        return null;
    }

    /// <summary>
    /// Waits waitToApplayDelayedDamageStart seconds, starts the ring damage, waits
    /// waitToApplayDelayedDamageDestroy seconds and then force-destroys the bomb, without waiting
    /// for the rings to finish.
    /// </summary>
    protected IEnumerator WaitToApplyDelayerDamage()
    {
        yield return new WaitForSeconds(waitToApplayDelayedDamageStart);

        ApplyDelayedDamage();

        yield return new WaitForSeconds(waitToApplayDelayedDamageDestroy);

        DestroySelfForced();
    }

    /// <summary>
    /// The ApplyDelayerDamage flag makes repeat calls return at once, so the effects and ring
    /// damage start only once.
    /// </summary>
    public override void ApplyDelayedDamage()
    {
        if (ApplyDelayerDamage)
        {
            return;
        }
        ApplyDelayerDamage = true;

        ApplyDelayedDamageEffects();

        // Runs on CoroutineRunner instead of this block, so the ring sequence is not bound to the
        // bomb, which WaitToApplyDelayerDamage may destroy first.
        CoroutineRunner.Instance.StartCoroutine(DelayedDamage());

    }

    IEnumerator DelayedDamage()
    {
        // Grid, position and manager are captured once at the start. Ring cells are fetched again
        // for each ring, so they reflect the grid at that moment.
        global::Assets.Scripts.inGame.grid.InGameGrid grid = ingameCycleController.Grid;
        CellPosition myCellPos = cellPosition;
        DamagingManager damagingManager = ingameCycleController.DamagingManager;

        for (int i = 1; i <= radius; i++)
        {
            // Alternative-death blocks go to a separate list, which is damaged right after the
            // normal cells of the same ring.
            List<CellPosition> cellPoses = new List<CellPosition>();
            List<CellPosition> altCellPoses = new List<CellPosition>();
            List<CellPosition> affectedCellPositions = grid.GetCellPositionInRadiusFixed(myCellPos, i);
           
            if (affectedCellPositions != null)
            {
                if (isRadiusRound)
                {
                    for (int j = 0; j < affectedCellPositions.Count; j++)
                    {
                        //просто ромб, без округлений. Очерк +1 за пределы кругового.
                        if (Mathf.Abs(affectedCellPositions[j].currentSectorLocalCol - myCellPos.currentSectorLocalCol) + Mathf.Abs(affectedCellPositions[j].currentSectorLocalRow - myCellPos.currentSectorLocalRow) > radius + 1)
                        {
                            continue;
                        }
                        if (affectedCellPositions[j].cell != null && affectedCellPositions[j].cell.block != null && affectedCellPositions[j].cell.block.IsAlternativeDeth)
                        {
                            altCellPoses.Add(affectedCellPositions[j]);
                        }
                        else
                        {
                            cellPoses.Add(affectedCellPositions[j]);
                        }
                        // Each hit block takes the bomb's deathColor, and its sprites move up 10
                        // sorting steps per ring, so ring 3 adds 30.
                        if (affectedCellPositions[j].cell != null && affectedCellPositions[j].cell.block != null)
                        {
                            affectedCellPositions[j].cell.block.deathColor = deathColor;
                            if (affectedCellPositions[j].cell.block != null && affectedCellPositions[j].cell.block.view != null && affectedCellPositions[j].cell.block.view.Sprites != null)
                            {
                                affectedCellPositions[j].cell.block.view.Sprites.increaseOrderInLayer(i * 10);
                            }
                        }
                    }
                }
                else
                {
                    // Without the round filter, every ring cell goes to the normal list.
                    for (int j = affectedCellPositions.Count - 1; j >= 0; j--)
                    {
                        CellPosition cp = affectedCellPositions[j];
                        cellPoses.Add(cp);
                        if (cp.cell != null && cp.cell.block != null)
                        {
                            cp.cell.block.deathColor = deathColor;
                            if (cp.cell.block.view != null && cp.cell.block.view.Sprites != null)
                            {
                               cp.cell.block.view.Sprites.increaseOrderInLayer(i * 10);
                            }
                        }
                    }
                }
            }

            // The wait comes before each ring's damage, so delays add up: with {0.1, 0.2}, ring 1
            // is hit at 0.1 s and ring 2 at 0.3 s.
            yield return new WaitForSeconds(delays[i - 1]);
            damagingManager.DamageCellPositions(cellPoses, DamageType.Elements, delayedCarpet);
            damagingManager.DamageCellPositions(altCellPoses, DamageType.Elements, delayedCarpet);
        }

        // Unlocks every cell that GetDmgCellPositions locked, once all rings are done.
        for (int i = delayedDamageCellPositions.Count - 1; i >=0 ; i--)
        {
            CellPosition cp = delayedDamageCellPositions[i];
            cp.IsLock = false;
        }
    }

    /// <summary>
    /// Builds the controllers for the immediate damage path and returns them as a one-element list
    /// holding a composite.
    /// </summary>
    protected override List<CellPositionDamagingController> GetInternalSubCellPosDmgController(
        CellPositionDamagingControllerFactory cpDmgControllerFactoy,
        CellPositionDamagingController cpDmgController,
        CellPosition myCellPos,
        global::Assets.Scripts.inGame.grid.InGameGrid grid,
        bool makeCarpet)
    {

        // A negative deathColor counts as unset and is replaced by a random non-negative value,
        // shared by all blocks this bomb hits.
        if (deathColor < 0)
        {
            deathColor = UnityEngine.Random.Range(0, Int32.MaxValue);
        }
        List<CellPositionDamagingController> cpdms = new List<CellPositionDamagingController>();

        // A decorated block's own controllers come first, and only when damageBypass is set.
        if (decoratedBlock != null && damageBypass)
        {
            List<CellPositionDamagingController> subCpdms = decoratedBlock.GetSubCellPosDmgController(cpDmgControllerFactoy, cpDmgController, myCellPos, grid, makeCarpet);
            if (subCpdms != null)
            {
                cpdms.AddRange(subCpdms);
            }
        }

        Cell cell = myCellPos.cell;
        bool needToPlaceCarpet = makeCarpet;
        // Same carpet search as CheckForCarpet; the result also becomes the composite's
        // placeCarpet flag.
        if (!needToPlaceCarpet)
        {
            while (cell != null)
            {
                if (cell.cellModel.Type == "carpetCell")
                {
                    needToPlaceCarpet = true;
                    break;
                }
                cell = cell.decoratedCell;
            }

            if (shuffleCell != null)
            {
                cell = shuffleCell.cell;
                while (cell != null)
                {
                    if (cell.cellModel.Type == "carpetCell")
                    {
                        needToPlaceCarpet = true;
                        break;
                    }
                    cell = cell.decoratedCell;
                }
            }
        }


        if (needToPlaceCarpet)
        {
            myCellPos.TryGenerateCarpet();
        }

        // Collects alternative-death cells; no DamageDelay is set on it, and it is added after all
        // ring controllers.
        CellPositionDamagingController myCpdm = createDamageController(cpDmgControllerFactoy);
        myCpdm.NoPause = true;

        for (int i = 1; i <= radius; i++){
            CellPositionDamagingController cellPosDmgController = createDamageController(cpDmgControllerFactoy);
            cellPosDmgController.NoPause = true;
            // Ring i's controller takes delays[i - 1] as its delay.
            cellPosDmgController.DamageDelay = delays[i - 1];
            List<CellPosition> affectedCellPositions = grid.GetCellPositionInRadiusFixed(myCellPos, i);
            if (affectedCellPositions != null)
            {
                if (isRadiusRound)
                {
                    //просто ромб, без округлений. Очерк +1 за пределы кругового.
                    for (int j = 0; j < affectedCellPositions.Count; j++)
                    {
                        if (Mathf.Abs(affectedCellPositions[j].currentSectorLocalCol - myCellPos.currentSectorLocalCol) + Mathf.Abs(affectedCellPositions[j].currentSectorLocalRow - myCellPos.currentSectorLocalRow) > radius + 1)
                        {
                            continue;
                        }

                        // In the round branch, alternative-death blocks go to myCpdm instead of
                        // the ring's controller; the non-round branch does not split them.
                        if (affectedCellPositions[j].cell != null && affectedCellPositions[j].cell.block != null && affectedCellPositions[j].cell.block.IsAlternativeDeth)
                        {
                            myCpdm.AddCellPos(affectedCellPositions[j]);
                        }
                        else
                        {
                            cellPosDmgController.AddCellPos(affectedCellPositions[j]);
                        }
                        if (affectedCellPositions[j].cell != null && affectedCellPositions[j].cell.block != null){
                            affectedCellPositions[j].cell.block.deathColor = deathColor;
                            if (affectedCellPositions[j].cell.block != null && affectedCellPositions[j].cell.block.view != null && affectedCellPositions[j].cell.block.view.Sprites != null)
                            {
                                affectedCellPositions[j].cell.block.view.Sprites.increaseOrderInLayer(i * 10);
                            }
                        }

                    }
                }
                else
                {
                    foreach (CellPosition cellPos in affectedCellPositions)
                    {
                        cellPosDmgController.AddCellPos(cellPos);
                        if (cellPos.cell != null && cellPos.cell.block != null){
                            cellPos.cell.block.deathColor = deathColor;
                            // As in the round branch, view and Sprites may be missing.
                            if (cellPos.cell.block.view != null && cellPos.cell.block.view.Sprites != null)
                            {
                                cellPos.cell.block.view.Sprites.increaseOrderInLayer(i * 10);
                            }
                        }
                    }
                }
            }

            cpdms.Add(cellPosDmgController);
        }

        cpdms.Add(myCpdm);

        // placeCarpet is set only on the composite, from the search above.
        CellPositionDamagingController compositeCpdm = cpDmgControllerFactoy.CreateCompositeCellPositionDamagingController(cpdms);
        compositeCpdm.placeCarpet = needToPlaceCarpet;

        List<CellPositionDamagingController> result = new List<CellPositionDamagingController>() { compositeCpdm };
        return result;
    }

    /// <summary>
    /// Editor hook that clamps radius to 0 or more and resizes delays to radius, keeping the
    /// leading values. Going from radius 3 to 2 turns {0.1, 0.2, 0.3} into {0.1, 0.2}, and going
    /// from 2 to 4 turns {0.1, 0.2} into {0.1, 0.2, 0, 0}.
    /// </summary>
    protected virtual void OnValidate()
    {
        if (radius < 0)
        {
            radius = 0;
        }

        if (delays == null)
        {
            delays = new float[radius];
        }

        if (radius != delays.Length)
        {
            float[] newDelays = new float[radius];
            for (int i = 0; i < delays.Length && i < radius; i++)
            {
                newDelays[i] = delays[i];
            }
            delays = newDelays;
        }
    }


}
