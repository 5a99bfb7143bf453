/*
 * Decides whether player input on the grid is blocked, using three separate sources. The first is
 * a set of owner objects that call AddLock and ReleaseLock. The second is an internal flag that
 * boost switcher events raise on activation and clear on completion, break or deactivation. The
 * third is a per-cell reference count for individual positions. Call init before use and deinit
 * when done; deinit also resets the internal flag and the cell counts. Every change funnels
 * through onChangeLockControl, which subclasses may override.
 */
namespace Assets.Scripts.inGame.InputController
{
    using System;
    using System.Collections.Generic;
    using Assets.scripts.inGame.boosts;
    using Assets.Scripts.inGame.grid;
    using UnityEngine;

    public abstract class PlayerGridInputController : MonoBehaviour
    {
        protected InGameGrid grid;

        private BoostSwitcher boostController;

        /// <summary>
        /// Raised and cleared only by the boost event handlers below, through the
        /// internalLockControl setter.
        /// </summary>
        private bool _internalLockControl;

        /// <summary>
        /// Receives the value of LockControl only, so listeners see the owner-set state, not the
        /// boost flag or cell locks.
        /// </summary>
        public Action<bool> LockControlChanged;

        /// <summary>
        /// True while any owner passed to AddLock has not released; this is independent of the
        /// boost flag and cell counts.
        /// </summary>
        public bool LockControl
        {
            get
            {
                return locks.Count > 0;
            }
        }

        protected bool internalLockControl
        {
            get
            {
                return _internalLockControl;
            }

            set
            {
                // Writing the current value returns early, so listeners are notified only on an
                // actual transition.
                if (value == _internalLockControl)
                {
                    return;
                }

                _internalLockControl = value;
                onChangeLockControl();
            }
        }

        /// <summary>
        /// Combined block that subclasses can test: any owner lock or an active boost. Per-cell
        /// locks are checked separately through isLock.
        /// </summary>
        protected bool generalLockControl
        {
            get
            {
                return LockControl || internalLockControl;
            }
        }

        // cellPos, lockersCount
        private Dictionary<CellPosition, int> cellPositionLockers = new Dictionary<CellPosition, int>();

        /// <summary>
        /// A set, so one sender counts once however many times it calls AddLock.
        /// </summary>
        private HashSet<object> locks = new HashSet<object>();

        /// <summary>
        /// If the grid already has a sector, the handler runs immediately so subclasses handle the
        /// current sector and not only later changes. A null boostController leaves only the grid
        /// wired.
        /// </summary>
        public virtual void init(InGameGrid grid, BoostSwitcher boostController)
        {
            this.grid = grid;
            grid.GridSectorChanged += OnGridSectorChanged;
            if (grid.currentSector != null)
            {
                OnGridSectorChanged();
            }

            this.boostController = boostController;
            if (boostController == null)
            {
                return;
            }

            boostController.activateBoostEventHandler += onActivateBoostEvent;
            boostController.boostActionCompleteEvent += onDectivateBoostEvent;
            boostController.boostBreakEvent += onDectivateBoostEvent;
            boostController.deactivateBoostEventHandler += onDectivateBoostEvent;
        }

        /// <summary>
        /// The owner set is not cleared here, so owners still holding locks keep LockControl true
        /// after deinit.
        /// </summary>
        public virtual void deinit()
        {
            if (grid != null)
            {
                grid.GridSectorChanged -= OnGridSectorChanged;
            }

            this.grid = null;
            if (boostController != null)
            {
                boostController.activateBoostEventHandler -= onActivateBoostEvent;
                boostController.boostActionCompleteEvent -= onDectivateBoostEvent;
                boostController.boostBreakEvent -= onDectivateBoostEvent;
                boostController.deactivateBoostEventHandler -= onDectivateBoostEvent;
            }

            boostController = null;
            _internalLockControl = false;
            cellPositionLockers.Clear();
        }

        /// <summary>
        /// Counts are per position, so overlapping requests stack: locking {A} twice then unlocking
        /// {A} once leaves A locked with count 1. Listeners are notified once per call, even for an
        /// empty set.
        /// </summary>
        public void lockConcreteCellPositions(HashSet<CellPosition> cellPositions)
        {
            foreach (CellPosition cellPos in cellPositions)
            {
                if (cellPositionLockers.ContainsKey(cellPos))
                {
                    cellPositionLockers[cellPos]++;
                }
                else
                {
                    cellPositionLockers.Add(cellPos, 1);
                }
            }

            onChangeLockControl();
        }

        public void unlockConcreteCellPositions(HashSet<CellPosition> cellPositions)
        {
            foreach (CellPosition cellPos in cellPositions)
            {
                if (cellPositionLockers.ContainsKey(cellPos))
                {
                    // The entry is removed when its count reaches zero, so isLock reports false
                    // only once every lock on that position is matched.
                    if (--cellPositionLockers[cellPos] <= 0)
                    {
                        cellPositionLockers.Remove(cellPos);
                    }
                }
                else
                {
                    // An unlock without a matching lock only logs, so counts never go negative.
                    Debug.LogWarning($"cellPositionLockers not contains cellPos! c:{cellPos.currentSectorLocalCol} ({cellPos.globalCol}) r:{cellPos.currentSectorLocalRow} ({cellPos.globalRow})!");
                }
            }

            onChangeLockControl();
        }

        public bool isLock(CellPosition cellPos)
        {
            return cellPositionLockers.ContainsKey(cellPos);
        }

        public void AddLock(object sender)
        {
            if (!locks.Contains(sender))
            {
                locks.Add(sender);
                // Notifies only on the transition from no owners to one owner.
                if (locks.Count == 1)
                {
                    onChangeLockControl();
                }
            }
        }

        public void ReleaseLock(object sender)
        {
            if (locks.Contains(sender))
            {
                locks.Remove(sender);
                // Notifies only when the last owner releases.
                if (locks.Count == 0)
                {
                    onChangeLockControl();
                }
            }
        }

        protected virtual void onChangeLockControl()
        {
            if (LockControlChanged != null)
            {
                LockControlChanged(LockControl);
            }
        }

        protected virtual void OnGridSectorChanged()
        {
        }

        private void onActivateBoostEvent(Boost boost)
        {
            internalLockControl = true;
        }

        /// <summary>
        /// Shared by the completion, break and deactivation events, so any of them clears the boost
        /// lock.
        /// </summary>
        private void onDectivateBoostEvent(Boost boost)
        {
            internalLockControl = false;
        }
    }
}
