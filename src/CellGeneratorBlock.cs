/*
 * Generates a cell of a given model near this block's position at regular intervals. Generation
 * runs every stepTGeneration finished steps that modified the grid while the game result is still
 * unknown. When step counting is off, it runs on a repeating timer of timeTGeneration seconds
 * instead. Each time, it searches square rings of growing radius around the block's position, in
 * random order within each ring. It uses the first position that lacks a cell of that model, or,
 * if allowed, has no cell at all. The new cell goes under the position's last decorated cell, or
 * becomes the position's cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Modules.utils;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame;

public class CellGeneratorBlock : Block
{

    [HideInInspector] public InGameGrid _grid;
    [HideInInspector] public CellFactoryController _cellFactory;
    CellModel cellModel;
    bool isGenerationInEmptyCellPos;

    int stepCounter;
    /// <summary>
    /// Both fields being positive would still select step mode only, since OnEnable checks steps
    /// first.
    /// </summary>
    int stepTGeneration = 2;
    float timeTGeneration = -1;
    public AbstractInGameCycleController _inGameCycleController
    {
        // Looks up a ShuffleInGameCycleController specifically; the as cast yields null when the
        // provider returns anything else.
        get {
            return SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)) 
                    as ShuffleInGameCycleController; 
        }
    }

    protected override void OnEnable() {
        base.OnEnable();
        if (stepTGeneration>0) {
            _inGameCycleController.FinishStepEvent += onFinishStepEvent;
        } else if (timeTGeneration > 0) {
            // onGenerationTime reschedules itself, so the timer repeats.
            CoroutineRunner.Instance.DelayedCall(onGenerationTime, timeTGeneration);
        }
    }

    protected override void OnDisable() {
        if(_inGameCycleController!=null) {
            _inGameCycleController.FinishStepEvent -= onFinishStepEvent;
        }
        base.OnDisable();
    }

    void onFinishStepEvent(AbstractInGameCycleController.UserIntervention intervention) {
        if (_inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.unknown
            && intervention == AbstractInGameCycleController.UserIntervention.gridModification) {
            
            stepCounter++;
            if (isGenerationTimeByStep())
            {
                tryGenericCell();
            }
        }
    }

    bool isGenerationTimeByStep()
    {
        // The counter resets on each hit. With stepTGeneration 2, generation runs on every second
        // qualifying step.
        if (stepTGeneration > 0 && stepCounter >= stepTGeneration)
        {
            stepCounter = 0;
            return true;
        }
        return false;
    }
        
    void onGenerationTime()
    {
        tryGenericCell();
        CoroutineRunner.Instance.DelayedCall(onGenerationTime, timeTGeneration);
    }
 
    public void tryGenericCell()
    {
        CellPosition cellPosition = getDstCell();
        if (cellPosition == null)
        {
            return;
        }
        Cell cell = _cellFactory.createCell(cellModel);
        if (cell == null)
        {
            return;
        }
        
        // With a decorated cell present, the new cell is attached to the last decorated cell
        // instead of replacing the position's cell.
        Cell lastDecoratedCell = cellPosition.GetLastDecoratedCell();
        if(lastDecoratedCell != null) {
            lastDecoratedCell.SetDecoratedCell(cell);
        } else {
            cellPosition.SetCell(cell);
        }
      
    }

    private CellPosition getDstCell() {
        // A locked center position yields no destination.
        if(cellPosition == null || cellPosition.IsLock) {
            return null;
        }
            
        
        // The largest distance from cellPosition to any grid edge on either axis, so the rings
        // reach the whole grid. Example: width 8 with column 2 gives 5 and 2; height 6 with row 4
        // gives 1 and 4; maxRadius is 5.
        int maxRadius =
            Mathf.Max(new[] {
                _grid.width - cellPosition.currentSectorLocalCol - 1, cellPosition.currentSectorLocalCol,
                _grid.height - cellPosition.currentSectorLocalRow - 1, cellPosition.currentSectorLocalRow
            });

        for(int r = 1; r <= maxRadius; r++) {
            int[][] coordShiftsForCurrentRadius = getCellCoordShiftFromRadius(r);
            for(int i = 0; i < coordShiftsForCurrentRadius.Length; i++) {
                int checkCellPosCol = coordShiftsForCurrentRadius[i][0] + cellPosition.currentSectorLocalCol;
                int checkCellPosRow = coordShiftsForCurrentRadius[i][1] + cellPosition.currentSectorLocalRow;
                CellPosition checkCellPos = _grid[checkCellPosCol, checkCellPosRow];
                
                if(checkCellPos == null) {
                    continue;
                }
                
                if(checkCellPos.cell == null) {
                    if(!isGenerationInEmptyCellPos) {
                        continue;
                    }
                    return checkCellPos;
                }
                
                // Positions that already hold a cell of this model are skipped.
                if(checkCellPos.CountCellsByModel(cellModel) > 0) {
                    continue;
                }
                
                return checkCellPos;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Offsets of the square ring at Chebyshev distance r, 8r of them. Example r = 1: i = -1 adds
    /// (-1,1), (1,1), (1,-1), (-1,-1), and i = 0 adds (0,1), (1,0), (0,-1), (-1,0).
    /// </summary>
    int[][] getCellCoordShiftFromRadius(int r) {
        List<int[]> checkCellCoords = new List<int[]>();
        
        for (int i = -r; i < r; i++) {
            checkCellCoords.Add(new []{i,  r});
            checkCellCoords.Add(new []{r,  -i});
            checkCellCoords.Add(new []{-i, -r});
            checkCellCoords.Add(new []{-r, i});
        }
        return randomMixCoords(checkCellCoords.ToArray());
    }

    /// <summary>
    /// Each result slot draws a random index from the remaining list and removes it, so every pair
    /// appears exactly once, copied into a new two-element array.
    /// </summary>
    public static int[][] randomMixCoords(int[][] array) {
        int[][] result = new int[array.Length][];
        
        List<int> listindex = new List<int>();
        for (int i = 0; i < array.Length; i++) {
            listindex.Add(i);
        }

        for (int i = 0; i < array.Length; i++) {
            result[i] = new int[2];
            int index = listindex[CDRandom.RandomValue(0, listindex.Count)];
            listindex.Remove(index);
            result[i][0] = array[index][0];
            result[i][1] = array[index][1];
        }
        
        return result;
    }
}
