/*
 * Runs automatic match detection as an endless coroutine on the shared runner. Each pass waits
 * until the time delay and the frame delay have passed and matching is not paused. The grid is
 * scanned only if it changed after the previous scan started. A scan asks BlockChainDamager to
 * destroy chains, filtered by VerifyComponent, and then updates the game result. Both delays can
 * only be lengthened from outside. The solver and grid are fetched from the scene on every access.
 */
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame.blockChain;
using System.Collections;
using System.Collections.Generic;

public class MatchesProcessor
{
    private float autoMatchingDelay = 0.1f;
    private float nextAutoMatchTime;
    private float lastAutoMatchStarted;
    private bool autoMatchingPaused;
    private Assets.scripts.inGame.InGameCycleController.ShuffleInGameCycleController inGame;
    private BlockChainDamager blockChainDamager;

    private int autoMatchingDelayFrames;
    private int framesSinceLastMatch;

    public MatchesProcessor(float autoMatchingDelay, Assets.scripts.inGame.InGameCycleController.ShuffleInGameCycleController inGame, BlockChainDamager blockChainDamager)
    {
        this.autoMatchingDelay = autoMatchingDelay;

        nextAutoMatchTime = UnityEngine.Time.realtimeSinceStartup;
        autoMatchingPaused = false;
        this.inGame = inGame;
        this.blockChainDamager = blockChainDamager;
        // Assumes 30 frames per second. A delay of 0.1 seconds gives 3 frames.
        autoMatchingDelayFrames = (int)(30f * autoMatchingDelay);
        framesSinceLastMatch = 0;
    }

    public CollapseSolver CollapseSolver => (CollapseSolver)SceneComponentProvider.GetComponent(typeof(CollapseSolver));

    public InGameGrid Grid => (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid));
    
    /// <summary>
    /// True when nothing has changed in the grid since the last scan started.
    /// </summary>
    public bool GridAnalyzed => Grid.lastChangeTime <= lastAutoMatchStarted;

    public void StartMatching()
    {
        Assets.Modules.utils.CoroutineRunner.Instance.StartCoroutine(DoAutoMatches());
    }

    public void Pause()
    {
        autoMatchingPaused = true;
    }

    public void Resume()
    {
        autoMatchingPaused = false;
    }

    /// <summary>
    /// Only pushes the next scan later and never brings it forward.
    /// </summary>
    public void DelayAutoMatches(float delay)
    {
        float newTime = UnityEngine.Time.realtimeSinceStartup + delay;

        if (nextAutoMatchTime < newTime)
        {
            nextAutoMatchTime = newTime;
        }
    }

    /// <summary>
    /// Lowers the frame counter so that `frames` more frames must pass. With 3 delay frames and
    /// frames 10, the counter drops to -7 and needs 10 frames to reach 3. Nothing else resets the
    /// counter.
    /// </summary>
    public void DelayAutoMatchesFrames(int frames)
    {
        int newTime = autoMatchingDelayFrames - frames;

        if (framesSinceLastMatch > newTime)
        {
            framesSinceLastMatch = newTime;
        }
    }

    private IEnumerator DoAutoMatches()
    {
        // Zero lets the first pass scan any grid that has already changed.
        lastAutoMatchStarted = 0.0f;

        while (true)
        {
            // Waits while the solver or grid is missing from the scene.
            if (CollapseSolver == null || Grid == null)
            {
                yield return null;
                continue;
            }

            while (UnityEngine.Time.realtimeSinceStartup < nextAutoMatchTime || framesSinceLastMatch < autoMatchingDelayFrames || autoMatchingPaused)
            {
                framesSinceLastMatch++;
                yield return null;
            }

            nextAutoMatchTime = UnityEngine.Time.realtimeSinceStartup + autoMatchingDelay;
            // Ends the coroutine if the grid disappeared during the wait.
            if(Grid == null)
            {
                yield break;
            }
            framesSinceLastMatch++;
            if (Grid.lastChangeTime > lastAutoMatchStarted)
            {
                lastAutoMatchStarted = UnityEngine.Time.realtimeSinceStartup;
                blockChainDamager.tryDestroyBlockChains(null, VerifyComponent);
                inGame.updateGameResult();
            }
            else
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Rejects a figure when, above any of its positions, the nearest block up the previous-gravity
    /// chain has the same view and is still collapsing. Each such block would join the match after
    /// landing. On rejection the grid is flagged as changed so a later pass checks the figure
    /// again. A null figure is accepted.
    /// </summary>
    private bool VerifyComponent(IShuffleFigure figure)
    {

        if(figure == null)
        {
            return true;
        }
        int flyingBlocks = 0;
        for (int i = figure.cellPositions.Count - 1; i >= 0; i--)
        {
            for (CellPosition l_cellPos = figure.cellPositions[i].PrevGravityCellPosition; l_cellPos != null; l_cellPos = l_cellPos.PrevGravityCellPosition)
            {
                if(l_cellPos.cell != null && l_cellPos.cell.block != null)
                {
                    if(l_cellPos.cell.block.blockModel.View == figure.cellPositions[i].cell.block.blockModel.View && l_cellPos.cell.block.isCollapsing)
                    {
                        flyingBlocks++;
                    }
                    break;
                }
            }
           
        }
        if(flyingBlocks > 0)
        {
            InGameGrid.NotifyGridOfChange();
            return false;
        }
        return true;
    }
}
