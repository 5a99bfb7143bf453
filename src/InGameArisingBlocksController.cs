/*
 * Drives rising blocks during a level. Build collects the arising block models whose link bit
 * matches a basic colored block in the bank, subscribes to the cycle controller's step event, and
 * notes win conditions that target arising blocks. Once the grid is built, it gathers generator
 * cells and the arising blocks already placed. After each grid-modifying step, every tracked block
 * rises, and a countdown triggers generation at random generators, limited by the grid cap and by
 * what the win conditions still need. A block stops being tracked when it is destroyed or reaches
 * the top, where it is destroyed.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.Utils.MVVMUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class InGameArisingBlocksController : GridBuilderExtension
{
    private ShuffleInGameCycleController inGameCycleController;
    private InGameArisingModel arisingModel;
    private List<ArisingBlock> existingDynamic = new List<ArisingBlock>();
    private int stepsBeforeGeneration;
    private int interval;
    private List<ArisingBlockGeneratorCell> generators = new List<ArisingBlockGeneratorCell>();
    private List<ArisingBlockModel> availableModels = new List<ArisingBlockModel>();
    private List<WinConditionGetSomeBlock> arisingWinConditions = new List<WinConditionGetSomeBlock>();

    public override IEnumerator Build(InGameModel inGame)
    {
        // A level without intervals gets no subscriptions at all, so no block ever rises or is
        // generated.
        if (inGame.ArisingModel == null
            || inGame.ArisingModel.Intervals == null
            || inGame.ArisingModel.Intervals.Count <= 0)
            yield break;
        arisingModel = inGame.ArisingModel;
        var blockBank = inGame.BlockBank;
        var availableBasicLinkBits = new HashSet<int>();
        for (int i = 0; i < blockBank.Count; i++)
        {
            if (blockBank[i] is ArisingBlockModel)
                availableModels.Add(blockBank[i] as ArisingBlockModel);
            if (blockBank[i].Type == "colorBlock")
                for (int j = 0; j < BlockModel.BASIC_COLORED_VIEWS.Length; j++)
                    if (blockBank[i].View == BlockModel.BASIC_COLORED_VIEWS[j])
                        availableBasicLinkBits.Add(blockBank[i].LinkBit);
        }
        // Example: if only colorBlock entries with link bits 1 and 2 use a basic colored view, an
        // arising model with link bit 4 is dropped from generation.
        availableModels.RemoveAll(m => !availableBasicLinkBits.Contains(m.LinkBit));

        inGameCycleController = (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
        inGameCycleController.FinishStepEvent += FinishStep;
        var winConditions = inGameCycleController.CurrentWinConditions;
        for (int i = 0; i < winConditions.Count; i++)
        {
            var win = winConditions[i] as WinConditionGetSomeBlock;
            if (win == null) continue;
            for (int j = 0; j < win.TargetBlocks.Count; j++)
            {
                if (win.TargetBlocks[j] is ArisingBlockModel)
                {
                    arisingWinConditions.Add(win);
                    // The break records each win condition once, even when several of its targets
                    // are arising blocks.
                    break;
                }
            }
        }
        // Generators and existing blocks live on the grid, so the scan waits for the build to
        // finish when it has not finished yet.
        if (!grid.isBuildComplete)
            grid.BuildComplete += Grid_BuildComplete;
        else Grid_BuildComplete();
        yield break;
    }

    private int ChoseInterval()
    {
        // The interval is drawn once per build and then reused for every countdown. The +1 pairs
        // with the decrement-then-check in FinishStep. For example, a drawn value of 2 triggers
        // generation on every third grid-modifying step.
        return arisingModel.Intervals[UnityEngine.Random.Range(0, arisingModel.Intervals.Count)] + 1;
    }

    private void Grid_BuildComplete()
    {
        SubscribeOnExisting();
        stepsBeforeGeneration = interval = ChoseInterval();
    }

    private void SubscribeOnExisting()
    {
        // Both the cell decorator chain and the block decorator chain are walked, so generators
        // and arising blocks are found at any depth.
        var list = grid.currentSector.allCellPositionList;
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if (list[i].cell == null) continue;
            for (Cell c = list[i].cell; c != null; c = c.decoratedCell)
            {
                if (c is ArisingBlockGeneratorCell)
                    generators.Add(c as ArisingBlockGeneratorCell);
            }
            for (Block b = list[i].cell.block; b!= null; b = b.decoratedBlock)
            {
                if (b is ArisingBlock)
                    SignBlock(b);
            }
        }
    }

    private void SignBlock(Block b)
    {
        var arising = b as ArisingBlock;
        existingDynamic.Add(arising);
        arising.destroyEventHandler += Arising_destroyEventHandler;
        arising.ReachTopEvent += Arising_ReachTopEvent;
    }

    private void Arising_ReachTopEvent(ArisingBlock block)
    {
        OnTopReached(block);
    }

    private void Arising_destroyEventHandler(Block block, bool isSilent)
    {
        existingDynamic.Remove(block as ArisingBlock);
        block.destroyEventHandler -= Arising_destroyEventHandler;
        (block as ArisingBlock).ReachTopEvent -= Arising_ReachTopEvent;
    }

    private void FinishStep(AbstractInGameCycleController.UserIntervention intervention)
    {
        // Only steps that changed the grid count. Other interventions neither raise blocks nor
        // advance the countdown.
        if (intervention != AbstractInGameCycleController.UserIntervention.gridModification) return;
        stepsBeforeGeneration--;
        // Rising happens before generation, so blocks created in this step first rise on the next
        // one.
        AriseAll();
        if (stepsBeforeGeneration <= 0)
        {
            stepsBeforeGeneration = interval;
            GenerateBlocks();
        }
    }

    private void AriseAll()
    {
        // The sort is ascending by local row and the loop runs from the end, so blocks with the
        // largest currentSectorLocalRow rise first.
        existingDynamic.Sort(LocalHeightComparer);
        for (int i = existingDynamic.Count - 1; i >= 0; i--)
            existingDynamic[i].Rise();
    }

    private int LocalHeightComparer(ArisingBlock first, ArisingBlock second)
    {
        if (first.cellPosition.currentSectorLocalRow > second.cellPosition.currentSectorLocalRow)
            return 1;
        if (first.cellPosition.currentSectorLocalRow < second.cellPosition.currentSectorLocalRow)
            return -1;
        return 0;
    }

    private void OnTopReached(ArisingBlock block)
    {
        // The block is detached and untracked before it is destroyed, so its destroy event cannot
        // reach Arising_destroyEventHandler a second time.
        Arising_destroyEventHandler(block, false);
        block.destroySelf(true);
    }

    private void GenerateBlocks()
    {
        var candidates = new List<ArisingBlockGeneratorCell>();
        int activeWinsPossibility;
        if (arisingWinConditions.Count > 0)
        {
            activeWinsPossibility = 0;
            for (int i = 0; i < arisingWinConditions.Count; i++)
            {
                // Adds up the remaining amount (required minus current) of each win condition that
                // targets arising blocks. Example: two conditions at 5/2 and 3/3 give 3.
                activeWinsPossibility += arisingWinConditions[i].RequiredValue - arisingWinConditions[i].CurrentValue;
            }
        }
        else
            activeWinsPossibility = int.MaxValue;
        // Example: MaxOnGrid 5, remaining wins 3, 1 existing block and 4 generators give
        // min(min(5,3)-1, 4) = 2. A negative result means nothing is generated.
        var maxLimit = Math.Min(Mathf.Min(arisingModel.MaxOnGrid, activeWinsPossibility) - existingDynamic.Count, generators.Count);
        for (int i = 0; i < generators.Count; i++)
        {
            if (ArisingBlockGeneratorCell.IsValidForGeneration(generators[i].cellPosition))
                candidates.Add(generators[i]);
        }
        for (int i = 0; i < candidates.Count && maxLimit > 0; i++)
        {
            // Each remaining candidate is picked with probability equal to the remaining quota
            // divided by the candidates left, which spreads the picks across the list. Example:
            // quota 2 with 4 candidates gives the first one 2/4.
            if (Random.Range(float.Epsilon, 1) < (float)maxLimit / (candidates.Count - i))
            {
                maxLimit--;
                var arising = candidates[i].Generate(availableModels[Random.Range(0, availableModels.Count)]);
                // Newly generated blocks are tracked at once, so they rise and count toward
                // MaxOnGrid from the next step.
                SignBlock(arising);
            }
        }
    }
}
