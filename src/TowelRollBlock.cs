/*
 * A roll block that, on its final hit, damages the cells returned by two strip lookups through its
 * position with element damage, then tries to lay carpet on its own cell. Start caches the
 * damaging manager and the grid from the scene, so damage depends on Start having run. Cells
 * holding a fireflyJar are split off and damaged in a separate call with a different flag.
 */
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame.gridElement.blocks;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame.shuffle;
using Assets.scripts.inGame.blockChain;
using Damaging;
using System.Collections.Generic;
using UnityEngine;

public class TowelRollBlock : Block {

    private bool collected = false;
    private CellPositionDamagingControllerFactory factory;
    private DamagingManager damagingManager;
    private InGameGrid grid;
    protected static BaseInGameCycleController ingameCycleController
    {
        get
        {
            return SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;
        }
    }

    private void Start()
    {
        damagingManager = ingameCycleController.DamagingManager;
        grid = SceneComponentProvider.GetComponent(typeof(InGameGrid)) as InGameGrid;
    }

    public override void setBlockModel(Assets.scripts.inGame.BlockModel blockModel) {
        base.setBlockModel(blockModel);
        collected = false;
    }

    /// <summary>
    /// Joins getCellPositionInStrip results for flag true and false, then drops every entry at the
    /// field cellPosition; damage passes that same position as myCellPos.
    /// </summary>
    public List<CellPosition> GetAffectedCellPositions(InGameGrid grid, CellPosition myCellPos) {
        List<CellPosition> positions = new List<CellPosition>();
        positions.AddRange(grid.getCellPositionInStrip(myCellPos, 1, true));
        positions.AddRange(grid.getCellPositionInStrip(myCellPos, 1, false));

        // The backward loop lets RemoveAt remove the own cell wherever it appears, including in
        // both strips, without skipping the next entry.
        for (int i = positions.Count - 1; i >= 0; i--) {
            if (positions[i].globalCol == cellPosition.globalCol && positions[i].globalRow == cellPosition.globalRow) {
                positions.RemoveAt(i);
            }
        }

        return positions;
    }

    public override bool damage(DamageType dmgType, bool makeCarpet = false) {
        // With more than one life left this is a plain hit; the area effect runs only on the last
        // life.
        if (lifeCount > 1) {
            return base.damage(dmgType);
        }
        bool rollDamage = base.damage(dmgType);

        var affectedCellPositions = GetAffectedCellPositions(grid, cellPosition);
        // Must come before the damage calls: it removes fireflyJar cells from
        // affectedCellPositions in place, so each cell is damaged in only one of the two calls.
        var splitedPositions = SplitNoGeneratingPositions(affectedCellPositions);   
        damagingManager.DamageCellPositions(affectedCellPositions, DamageType.Elements, true, false);
        damagingManager.DamageCellPositions(splitedPositions, DamageType.Elements, false, false);
        cellPosition.TryGenerateCarpet();
        return rollDamage;
    }

    List<CellPosition> SplitNoGeneratingPositions(List<CellPosition> originalAffected)
    {
        List<CellPosition> returnedPositions = new List<CellPosition>();
        for(int i = originalAffected.Count - 1; i >= 0; i--)
        {
            // Iterating backwards keeps RemoveAt from skipping items; the returned list is in
            // reverse input order.
            if (originalAffected[i].ContainsBlock("fireflyJar"))
            {
                returnedPositions.Add(originalAffected[i]);
                originalAffected.RemoveAt(i);
            }
        }
        return returnedPositions;
    }

}
