/*
 * Base for mode-specific grid data behaviour. Initialize binds a grid, and each UpdateGridData
 * clears any earlier cancel. OnStrategyComplete raises StrategyCompleted only if Cancel has not
 * been called since.
 */
using System;
using Assets.Scripts.inGame.grid;
using UnityEngine;

namespace Assets.scripts.inGame.grid.GridDataStrategies
{
    /// <summary>
    /// This is basic realization of behaviour methods that may be changed depending on game's game mode
    /// </summary>
    public class GridDataBehaviourStrategy : MonoBehaviour
    {
        public event Action<GridDataBehaviourStrategy, bool> StrategyCompleted;

        protected InGameGrid grid;
        protected bool cancellationRequested;

        public virtual void Initialize(InGameGrid grid)
        {
            this.grid = grid;
        }
        
        public virtual void UpdateGridData()
        {
            // An override that skips this base call keeps any earlier cancel, so its completion
            // would not be reported.
            cancellationRequested = false;
        }

        public virtual void Cancel()
        {
            cancellationRequested = true;
        }

        protected void OnStrategyComplete(bool isNeedUpdate)
        {
            if (cancellationRequested) return;
            
            if (StrategyCompleted != null)
                StrategyCompleted(this, isNeedUpdate);
        }
    }
}
