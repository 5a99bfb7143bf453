/*
 * Runs a list of grid-data strategies one after another and reports one combined result when the
 * sequence ends. ProcessGridData starts the first strategy, and each strategy's StrategyCompleted
 * event returns control here. The handler ORs that strategy's flag into isUpdatedNeeded and starts
 * the next strategy through a delayed call. After the last strategy, or at once for an empty list,
 * GridDataProcessingCompleted fires with the combined flag. Cancel, also triggered by the grid's
 * change events, detaches and cancels every strategy and bumps runVersion so that a pending
 * delayed start is dropped.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.scripts.inGame.grid.GridDataStrategies
{
    public class GridDataManager : MonoBehaviour
    {
        [NonSerialized] public InGameGrid grid;
        [FormerlySerializedAs("_gridDataStrategies")]
        public List<GridDataBehaviourStrategy> gridDataStrategies = new List<GridDataBehaviourStrategy>();
        /// <summary>
        /// Accumulates the strategies' update requests for the current run; true if any strategy
        /// reported true.
        /// </summary>
        private bool isUpdatedNeeded;
        /// <summary>
        /// Incremented only by Cancel; a delayed start captured under an older value is ignored.
        /// </summary>
        private int runVersion;

        public event Action<bool> GridDataProcessingCompleted;

        public bool IsExecuting { get; protected set; }

        public void ProcessGridData()
        {
            // Reset before each run so that a flag from an earlier run does not leak into this
            // run's result.
            isUpdatedNeeded = false;

            if (gridDataStrategies.Count == 0)
            {
                // With no strategies the event fires immediately with false, and IsExecuting is
                // never set to true.
                CompleteGridDataProcessing(isUpdatedNeeded);
                return;
            }

            IsExecuting = true;
            StartNextStrategy(gridDataStrategies[0]);
        }

        public void Cancel()
        {
            if (!IsExecuting)
            {
                return;
            }

            // Unsubscribing before calling Cancel means that a strategy reporting completion while
            // being cancelled no longer advances the sequence.
            for (int i = 0; i < gridDataStrategies.Count; i++)
            {
                gridDataStrategies[i].StrategyCompleted -= OnStrategyCompleted;
                gridDataStrategies[i].Cancel();
            }

            runVersion++;
            CompleteGridDataProcessing(false);
        }

        private void Awake()
        {
            SceneComponentProvider.RegisterComponent(typeof(GridDataManager), this);
            IsExecuting = false;
        }

        private void Start()
        {
            // Resolved in Start, after every Awake in the scene has run, so components registered
            // in Awake can be found.
            grid = (InGameGrid) SceneComponentProvider.GetComponent(typeof(InGameGrid));
            grid.GridChanged += OnGridChanged;
            grid.GridSectorIsGoingToChange += OnGridSectorIsGoingToChange;

            for (int i = 0; i < gridDataStrategies.Count; i++)
            {
                gridDataStrategies[i].Initialize(grid);
            }
        }

        private void OnDestroy()
        {
            for (int i = 0; i < gridDataStrategies.Count; i++)
            {
                if (gridDataStrategies[i] != null)
                {
                    gridDataStrategies[i].StrategyCompleted -= OnStrategyCompleted;
                }
            }

            if (grid != null)
            {
                grid.GridSectorIsGoingToChange -= OnGridSectorIsGoingToChange;
                grid.GridChanged -= OnGridChanged;
            }
        }

        private void OnStrategyCompleted(GridDataBehaviourStrategy completedStrategy, bool isUpdatedNeeded)
        {
            // A strategy is subscribed only while it runs; StartNextStrategy adds the handler
            // again for the next run.
            completedStrategy.StrategyCompleted -= OnStrategyCompleted;
            this.isUpdatedNeeded = this.isUpdatedNeeded || isUpdatedNeeded;
            TryCompleteGridManagerAction(completedStrategy);
        }

        private void TryCompleteGridManagerAction(GridDataBehaviourStrategy lastCompletedStrategy)
        {
            // A strategy missing from the list gives -1 and ends the run as if it were the last.
            // Example: with three strategies, completing index 2 finishes the run, while
            // completing index 0 schedules index 1.
            int strategyIndex = lastCompletedStrategy != null ? gridDataStrategies.IndexOf(lastCompletedStrategy) : -1;

            //this one is last strategy, complete processing
            if (strategyIndex < 0 || strategyIndex >= gridDataStrategies.Count - 1)
            {
                CompleteGridDataProcessing(isUpdatedNeeded);
                return;
            }

            int version = runVersion;
            // Passing 1 as the delay defers the next start instead of running it inside the
            // completing strategy's callback; the captured version detects a Cancel in between.
            CoroutineRunner.Instance.DelayedCall(() =>
            {
                if (version != runVersion)
                {
                    return;
                }

                StartNextStrategy(gridDataStrategies[strategyIndex + 1]);
            }, 1);
        }

        private void StartNextStrategy(GridDataBehaviourStrategy gridDataBehaviourStrategy)
        {
            if (gridDataBehaviourStrategy == null)
            {
                return;
            }

            gridDataBehaviourStrategy.StrategyCompleted += OnStrategyCompleted;
            gridDataBehaviourStrategy.UpdateGridData();
        }

        private void CompleteGridDataProcessing(bool isUpdatedNeeded)
        {
            IsExecuting = false;
            GridDataProcessingCompleted?.Invoke(isUpdatedNeeded);
        }

        private void OnGridSectorIsGoingToChange()
        {
            Cancel();
        }

        private void OnGridChanged()
        {
            Cancel();
        }
    }
}
