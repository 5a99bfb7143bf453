/*
 * A generator boost that never places blocks on cells covered by the level's hint masks. Those
 * cells are collected once into a static set shared by every instance.
 */
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.Scripts.Utils.MVVMUtils;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SetConcreteStartBlocksGeneratorBoost : Assets.scripts.inGame.boosts.concreteBoosts.SetConcreteBlockGeneratorBoost {

    /// <summary>
    /// Shared by every instance. OnDestroy of any instance sets it to null, and the next activation
    /// rebuilds it.
    /// </summary>
    protected static HashSet<CellPosition> hintCellPositions = null;

    protected static void FindHintCellPositions() {
        
        if(hintCellPositions != null) {
            return;
        }

        hintCellPositions = new HashSet<CellPosition>();
        ShuffleInGameCycleController inGameCycleController = (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
        List<InGameHintModel> inGameHints = inGameCycleController.CurrentLvl.InGame.Hints;
        InGameGrid grid = inGameCycleController.Grid;
        
        for (int i = 0; i < inGameHints.Count; i++) {
            // Columns and rows are paired by index, and the count comes from the column array.
            int maskLength = inGameHints[i].InGameUIMaskModel.cellPosColumns.Length;
            for (int j = maskLength - 1; j >= 0; j--) {
                int cellCol = inGameHints[i].InGameUIMaskModel.cellPosColumns[j];
                int cellRow = inGameHints[i].InGameUIMaskModel.cellPosRows[j];

                hintCellPositions.Add(grid[cellCol, cellRow]);
            }
        }
    }

    /// <summary>
    /// The hint set must exist before base.activate, because cell validation reads it.
    /// </summary>
    public override void activate()
    {
        FindHintCellPositions();
        base.activate();
    }

    /// <summary>
    /// Always applies the full neighbour rule, even in the singleCells pass.
    /// </summary>
    protected override bool ValidateCellPos(CellPosition cellPos, bool singleCells = false) {
        return base.ValidateCellPos(cellPos, false) && !hintCellPositions.Contains(cellPos);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        hintCellPositions = null;
    }

}
