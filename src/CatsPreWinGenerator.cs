/*
 * Pre-win step that runs once per instance and turns leftover moves, or leftover time, into bombs
 * and fireworks on random target cells. The cell count comes from the remaining time at five units
 * per cell, or otherwise from CalcPreWinSteps; the bomb count comes from a lookup table that a
 * formula extends past its end. Cells are locked as they are picked. A coroutine then fills them
 * 0.1 s apart, bombs first, spending a move and five time units per cell, before it invokes the
 * completion callback. With a time resource, another coroutine counts the time label down.
 */
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.modules.Sounds;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame.grid;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class CatsPreWinGenerator : BasePreWinAction
{
    public Action GenerationComplete;
    public Action GenerationStart;

    [SerializeField]
    BaseBlockGenerationRule bombGenerator;

    [SerializeField]
    BaseBlockGenerationRule fireworkGenerator;

    [SerializeField]
    BlockModelProvider[] _targetBlocks;

    [SerializeField]
    AbstractBlockSetter _blockSetter;

    [SerializeField]
    string soundOnGenerate;

    float generateDelta = 0.1f;
    InGameResource time;
    TimesInGameResourceModel timeModel;
    float progress;

    bool worked;

    /// <summary>
    /// Bomb count indexed by cell count, for 0 to 35 cells; for example, 10 cells give 3 bombs.
    /// </summary>
    static int[] bombNum = new int[] { 0, 1, 1, 1, 2, 2, 2, 3, 3, 3, 3, 3, 4, 4, 4, 5, 5, 5, 5, 6, 6, 6, 7, 7, 7, 7, 8, 8, 8, 9, 9, 9, 9, 10, 10, 10 };

    protected override bool CheckForActionAvailability()
    {
        // Caches the time resource that StartAction reads, so this check has to run before
        // StartAction.
        time = ingameCycleController.CurrentInGameResources.Find(r => r.inGameResorceModel is TimesInGameResourceModel);
        // Available once, while moves remain or while the time resource's progress is below 1.
        return !worked && (ingameCycleController.WinStepCount > 0 || (time != null && 1 - ((CatsInGameResourceTime)time).ResourceProgress > 0)) &&
            ingameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.preWin;
    }

    protected override void StartAction()
    {
        worked = true;
        int cellPositionsCount;
        if (time != null)
        {
            timeModel = (TimesInGameResourceModel)time.inGameResorceModel;
            progress = ((CatsInGameResourceTime)time).ResourceProgress;
            // For example, Times 60 with progress 0.5 gives 30 / 5 = 6 cells.
            cellPositionsCount = (int)(timeModel.Times * progress) / 5;
        }
        else
        {
            cellPositionsCount = ingameCycleController.CalcPreWinSteps();
        }

        int bombs = 0;

        if (cellPositionsCount >= bombNum.Length)
        {
            // Past the table, tmp counts the cells beyond 35, starting at 1. Each full 7 adds 2
            // bombs, and within the remainder 4 adds 1 and anything above 4 adds another. For
            // example, 40 cells give tmp 5, so 0 + 1 + 1 + 10 = 12 bombs.
            int tmp = cellPositionsCount - bombNum.Length + 1;
            bombs = ((tmp / 7) * 2) + ((tmp % 7) / 4) + ((((tmp % 7) - 4) > 0) ? 1 : 0) + bombNum[bombNum.Length - 1];
        }
        else
        {
            bombs = bombNum[cellPositionsCount];
        }

        if (time != null)
            StartCoroutine(TimeChangingCoroutine(bombs));
        List<CellPosition> positionsToGenerate = new List<CellPosition>();
        // Stops when no target cell remains or the count is reached. Locking each picked cell
        // keeps the next search from returning it again. If cellPositionsCount is 0, no cell is
        // picked.
        while (positionsToGenerate.Count < cellPositionsCount)
        {
            CellPosition cp = GetSomeCellPosition();
            if (cp == null)
                break;
            positionsToGenerate.Add(cp);
            cp.IsLock = true;
            if (positionsToGenerate.Count == cellPositionsCount)
                break;
        }

        StartCoroutine(SettingCoroutine(positionsToGenerate, bombs));
        // Reserves the spacing between placements plus two more steps; for example, 5 cells give
        // 0.1 * 4 + 0.2 = 0.6 s.
        ingameCycleController.ConfirmActivityFor(generateDelta * (positionsToGenerate.Count - 1) + 2 * generateDelta);
    }

    IEnumerator TimeChangingCoroutine(int bombs)
    {
        var timeTimeResource = (InGameResourceTime)time;
        int count;
        // Stops unless the label holds a plain integer; text such as 1:15 does not parse.
        if (!int.TryParse(timeTimeResource.timeLabel.text, out count)) yield break;

        // Spreads the countdown over the bombs' share of placement time; for example, 3 bombs and
        // a label of 30 give 0.3 / 30 = 0.01 s per step.
        var changeDelta = bombs * generateDelta / count;
        // Counts from count down to 0 inclusive, then deducts count from the resource in one step.
        for (int i = count; i >= 0; i--)
        {
            timeTimeResource.timeLabel.text = i.ToString();
            yield return new WaitForSeconds(changeDelta);
        }

        timeTimeResource.ModifyAmount(-count);
    }

    IEnumerator SettingCoroutine(List<CellPosition> positionsToGenerate, int bombs)
    {
        if (GenerationStart != null)
            GenerationStart();

        for (int i = 0; i < positionsToGenerate.Count; i++)
        {
            if (_blockSetter == null || ingameCycleController == null)
                break;

            // The first bombs positions get bombs and the rest get fireworks; for example, 6 cells
            // with 3 bombs give 3 bombs, then 3 fireworks.
            _blockSetter.setBlocks(i < bombs ?
                bombGenerator.createBlocks(positionsToGenerate[i].cell.BlockStack) :
                fireworkGenerator.createBlocks(positionsToGenerate[i].cell.BlockStack)
                , positionsToGenerate[i]);
            // The lock taken in StartAction is released once the cell has its block.
            positionsToGenerate[i].IsLock = false;

            ingameCycleController.WinStepCount--;
            Singleton<AudioManager>.Instance.SoundController.Play(soundOnGenerate, transform.position);
            // Five units are taken per placed cell, and five more once after the loop.
            if (time != null) time.ModifyAmount(-5);

            // No wait follows the last placement.
            if (i != positionsToGenerate.Count - 1)
                yield return new WaitForSeconds(generateDelta);
        }

        if (time != null) time.ModifyAmount(-5);
        if (ingameCycleController != null)
            ingameCycleController.WinStepCount = 0;
        // Completion is signalled by invoking _completionCallback directly.
        if (_completionCallback != null)
            _completionCallback(this);
        if (GenerationComplete != null)
            GenerationComplete();

    }

    protected CellPosition GetSomeCellPosition()
    {
        CellPosition cp = null;

        InGameGrid grid = ingameCycleController.Grid;

        int colRandom = UnityEngine.Random.Range(0, grid.width);
        int rowRandom = UnityEngine.Random.Range(0, grid.height);

        cp = grid[colRandom, rowRandom];
        if (CheckForCellPositionAvailability(cp))
        {
            return cp;
        }

        return GetNextAvailableCellPosition(grid, colRandom, rowRandom);
    }

    /// <summary>
    /// Searches outward from the random cell over growing offsets, up to the larger grid dimension
    /// minus 1. It returns the first available cell it reaches, or null.
    /// </summary>
    protected CellPosition GetNextAvailableCellPosition(InGameGrid grid, int col, int row)
    {
        CellPosition cp = null;

        int offset = 1;
        while (offset < (grid.width > grid.height ? grid.width : grid.height))
        {
            int colLast = col - offset > grid.width ? col - offset : 0;
            while (colLast <= (col + offset < grid.width ? col + offset : grid.width - 1))
            {
                int rowLast = row - offset > grid.height ? row - offset : 0;
                while (rowLast <= (row + offset < grid.height ? row + offset : grid.height - 1))
                {
                    cp = grid[colLast, rowLast];
                    if (CheckForCellPositionAvailability(cp))
                    {
                        return cp;
                    }

                    rowLast++;
                }

                colLast++;
            }

            offset++;
        }

        return null;
    }

    /// <summary>
    /// Same rule as the pick in PreWinElementsGenerator: the cell must be unlocked and its top
    /// block's model View must match a target BlockModel.
    /// </summary>
    protected bool CheckForCellPositionAvailability(CellPosition cp)
    {
        if (cp != null && !cp.IsLock && cp.cell != null && cp.cell.block != null)
        {
            for (int i = 0; i < _targetBlocks.Length; i++)
            {
                if (_targetBlocks[i].Model is BlockModel &&
                    cp.cell.block.blockModel.View == ((BlockModel)_targetBlocks[i].Model).View)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override void ModifyMainAction(BasePreWinAction mainPreWinAction)
    {
        if (!(mainPreWinAction is PreWinElementsExploder))
            return;

        PreWinElementsExploder preWinAction = (PreWinElementsExploder)mainPreWinAction;
        // Sets the exploder's budget to two iterations and clears its empty-pass streak.
        preWinAction.Rearm(2);
    }
}
