/*
 * Turns damage and destruction events into score. init attaches to each factory and to the
 * collapse solver. From there, each new damaging controller is attached to, and its start adds the
 * blocks and cells of its area to two dictionaries, each mapped to its cell position. A destroy
 * event then removes the entry and adds the fixed score at that position. All score changes go
 * through SetScore, which raises ScoreChangedEvent only on a real change. deinit detaches from
 * everything init and the tracking attached to.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.blockChain;
using UnityEngine;
using DamagingContext = Assets.scripts.inGame.scoreManager.DamagingContext;

namespace Assets.Scripts.inGame.scoreManager
{
    /// <summary>
    /// Counts the level score. Every damage controller the factories make is watched: when it
    /// starts, the blocks and cells of its area are noted, and each of them that is then destroyed
    /// (not silently) gives its score at its cell position; the controller's bonus score comes when
    /// it finishes. The moves left at a win give score through AddScoreForUnusedResource. The
    /// chains (match damages) between two calm moments of the collapse solver are counted and
    /// reported when the collapse window passes.
    /// </summary>
    public class ScoreManager : MonoBehaviour
    {
        /// <summary>
        /// Score for each tracked block destroyed non-silently. scoreForCell is the same for each
        /// tracked cell.
        /// </summary>
        [SerializeField]
        private int scoreForBlock = 20;
        [SerializeField]
        private int scoreForCell = 20;

        /// <summary>
        /// previous score, current score
        /// </summary>
        public event Action<int, int> ScoreChangedEvent;

        /// <summary>
        /// Score given at a cell position, for the floating labels.
        /// </summary>
        public event Action<CellPosition, int> CellPositionScoreEvent;

        /// <summary>
        /// The number of chains damaged in the collapse window that has just passed.
        /// </summary>
        public event Action<int> CollapseWindowPassedChains;

        public int Score { get; private set; }

        private List<CellPositionDamagingControllerFactory> factories = new List<CellPositionDamagingControllerFactory>();
        /// <summary>
        /// Holds the position noted when damage started, so the label appears where the block was
        /// at that moment.
        /// </summary>
        private Dictionary<Block, CellPosition> trackedBlocks = new Dictionary<Block, CellPosition>();
        private Dictionary<Cell, CellPosition> trackedCells = new Dictionary<Cell, CellPosition>();
        private CollapseSolver collapseSolver;
        private int chainsInCollapseWindow;

        public void init(List<CellPositionDamagingControllerFactory> factories)
        {
            // The list is copied, so later changes to the caller's list do not alter what deinit
            // detaches from.
            this.factories = new List<CellPositionDamagingControllerFactory>(factories);
            foreach (CellPositionDamagingControllerFactory factory in this.factories)
            {
                factory.createCellPositionDamagingControllerEventHandler += OnCreateCellPosDmgController;
            }

            // With no collapse solver, CollapseWindowPassedChains is never raised.
            collapseSolver = (CollapseSolver)SceneComponentProvider.GetComponent(typeof(CollapseSolver));
            if (collapseSolver != null)
            {
                collapseSolver.CollapseWindowPassed += OnCollapseWindowPassed;
            }

            chainsInCollapseWindow = 0;
            // Raises ScoreChangedEvent only if the previous score was not zero. After a score of
            // 1200, a new init reports (1200, 0).
            SetScore(0);
        }

        public void deinit()
        {
            foreach (CellPositionDamagingControllerFactory factory in factories)
            {
                factory.createCellPositionDamagingControllerEventHandler -= OnCreateCellPosDmgController;
            }
            factories.Clear();

            if (collapseSolver != null)
            {
                collapseSolver.CollapseWindowPassed -= OnCollapseWindowPassed;
                collapseSolver = null;
            }

            foreach (Block block in trackedBlocks.Keys)
            {
                block.destroyEventHandler -= OnBlockDestroy;
            }
            trackedBlocks.Clear();
            foreach (Cell cell in trackedCells.Keys)
            {
                cell.DestroyEventHandler -= OnCellDestroy;
            }
            trackedCells.Clear();
        }

        public void AddScoreForUnusedResource(int score)
        {
            // No cell position is passed, so no floating label is shown for this score.
            SetScore(Score + score);
        }

        private void OnCreateCellPosDmgController(CellPositionDamagingController cpDmgController)
        {
            cpDmgController.StartQueueDamagingEventHandler += OnStartQueueDamaging;
            cpDmgController.FinishQueueDamagingEventHandler += OnFinishQueueDamaging;
            cpDmgController.DestroyEventHandler += OnCellPosDmgControllerDestroy;
        }

        private void OnStartQueueDamaging(CellPositionDamagingController cpDmgController)
        {
            // The start handler is detached after its first call, so a controller's area is noted
            // and its chain counted at most once. The finish handler stays attached until the
            // controller is destroyed.
            cpDmgController.StartQueueDamagingEventHandler -= OnStartQueueDamaging;

            // Only Match3 damage counts as a chain.
            if (cpDmgController.DamageSourceType == DamageType.Match3)
            {
                chainsInCollapseWindow++;
            }

            DamagingContext context = new DamagingContext(cpDmgController);
            foreach (Block block in context.Blocks)
            {
                // A block already tracked by an earlier controller keeps its first position and a
                // single subscription, so it scores at most once.
                if (trackedBlocks.ContainsKey(block))
                {
                    continue;
                }
                trackedBlocks.Add(block, context.getBlockCellPos(block));
                block.destroyEventHandler += OnBlockDestroy;
            }
            foreach (Cell cell in context.Cells)
            {
                if (trackedCells.ContainsKey(cell))
                {
                    continue;
                }
                trackedCells.Add(cell, context.getCellCellPos(cell));
                cell.DestroyEventHandler += OnCellDestroy;
            }
        }

        private void OnFinishQueueDamaging(CellPositionDamagingController cpDmgController)
        {
            // Bonus score of zero or less is ignored. Positive bonus appears at the controller's
            // last cell position.
            if (cpDmgController.BonusScore > 0)
            {
                AddScore(cpDmgController.LastCellPosition, cpDmgController.BonusScore);
            }
        }

        private void OnCellPosDmgControllerDestroy(CellPositionDamagingController cpDmgController)
        {
            cpDmgController.StartQueueDamagingEventHandler -= OnStartQueueDamaging;
            cpDmgController.FinishQueueDamagingEventHandler -= OnFinishQueueDamaging;
            cpDmgController.DestroyEventHandler -= OnCellPosDmgControllerDestroy;
        }

        private void OnBlockDestroy(Block block, bool isSilent)
        {
            // Detaches even when the block is not tracked, so this handler runs at most once per
            // subscription.
            block.destroyEventHandler -= OnBlockDestroy;
            CellPosition cellPos;
            if (!trackedBlocks.TryGetValue(block, out cellPos))
            {
                return;
            }
            trackedBlocks.Remove(block);
            // A silent destroy (a block replaced or cleared away) gives nothing.
            if (!isSilent)
            {
                AddScore(cellPos, scoreForBlock);
            }
        }

        private void OnCellDestroy(Cell cell)
        {
            cell.DestroyEventHandler -= OnCellDestroy;
            CellPosition cellPos;
            if (!trackedCells.TryGetValue(cell, out cellPos))
            {
                return;
            }
            trackedCells.Remove(cell);
            AddScore(cellPos, scoreForCell);
        }

        private void OnCollapseWindowPassed()
        {
            // The count is read and reset before the event is raised, so the next window starts
            // from zero. Three Match3 starts in one window report 3.
            int chains = chainsInCollapseWindow;
            chainsInCollapseWindow = 0;
            if (CollapseWindowPassedChains != null)
            {
                CollapseWindowPassedChains(chains);
            }
        }

        private void AddScore(CellPosition cellPos, int score)
        {
            SetScore(Score + score);
            // Score is added even without a cell position, but then no label event is raised.
            if (cellPos != null && CellPositionScoreEvent != null)
            {
                CellPositionScoreEvent(cellPos, score);
            }
        }

        private void SetScore(int score)
        {
            int prevScore = Score;
            Score = score;
            // An unchanged score raises no event.
            if (prevScore != score && ScoreChangedEvent != null)
            {
                ScoreChangedEvent(prevScore, score);
            }
        }
    }
}
