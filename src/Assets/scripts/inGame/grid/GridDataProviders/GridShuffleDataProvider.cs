/*
 * Finds the swaps available on the grid by testing each pair of neighbouring cells against a set
 * of search strategies, and reports the results through events. A local search covers the current
 * sector and is skipped when the grid has not changed since the last one. A global search walks
 * every sector and reports how many hold at least one swap. Both run through
 * HardTaskManager.runHardTask with a completion callback and share existingShuffles, inProgress
 * and cancellationRequested, with the list guarded by a lock. Start must have fetched the grid
 * before any search is requested.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.Helpers;
using Assets.scripts.inGame.shuffle;
using Assets.Scripts.inGame.grid;
using InGame;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.scripts.inGame.grid.GridDataProviders
{
    public class GridShuffleDataProvider : MonoBehaviour
    {
        public event Action<List<ShuffleDescription>> AvailableShufflesChanged;
        public event Action<int> GlobalAvailableShufflesChanged;

        public event Action ShuffleSearchCanceled;

        [FormerlySerializedAs("ShuffleSearchStrategies")]
        public BaseShuffleSearchStrategy[] shuffleSearchStrategies;

        [FormerlySerializedAs("_gridShuffleOperation")]
        public GridShuffleOperations gridShuffleOperation;

        [NonSerialized]
        public List<ShuffleDescription> existingShuffles = new List<ShuffleDescription>();

        /// <summary>
        /// Set when a search starts and cleared in the completion callbacks. While it is set, new
        /// search requests are ignored.
        /// </summary>
        [NonSerialized]
        public bool inProgress;

        [NonSerialized]
        public bool cancellationRequested;

        private Assets.Scripts.inGame.grid.InGameGrid grid;
        /// <summary>
        /// Holds realtimeSinceStartup from when the last local scan began. float.MinValue forces
        /// the next request to rescan.
        /// </summary>
        private float lastSearchTime;

        /// <summary>
        /// Only positive offsets are used, so each neighbouring pair is visited once, from the cell
        /// with the lower column or row.
        /// </summary>
        private readonly int[][] SEARCH_DIRECTIONS = {
            new int[] {1, 0},
            new int[] {0, 1}
        };

        public void CalculateShuffles()
        {
            if (inProgress) return;

            cancellationRequested = false;
            inProgress = true;
            DoFindAvailableShuffles();
        }

        public void GlobalCalculateShuffles()
        {
            if (inProgress) return;

            cancellationRequested = false;
            inProgress = true;
            // The global scan overwrites existingShuffles with the results of every sector, so the
            // local cache has to be invalidated.
            lastSearchTime = float.MinValue;
            HardTaskManager.runHardTask(GlobalFindAvailableShuffles, OnGlobalShuffleChangedAction);
        }

        public void Cancel()
        {
            // Only a running search can be cancelled. Under the lock, the results are dropped and
            // the cache is invalidated. The running task checks the flag between cells and before
            // each add.
            if (!inProgress) return;

            lock (existingShuffles)
            {
                cancellationRequested = true;
                existingShuffles.Clear();
                lastSearchTime = float.MinValue;
            }
        }

        private void Awake()
        {
            SceneComponentProvider.RegisterComponent(typeof(GridShuffleDataProvider), this);
        }

        private void Start()
        {
            grid = (Assets.Scripts.inGame.grid.InGameGrid) SceneComponentProvider.GetComponent(typeof(Assets.Scripts.inGame.grid.InGameGrid));
        }

        private void OnShuffleChangedAction(object whatever)
        {
            lock (existingShuffles)
            {
                // A cancelled search resets both flags and raises ShuffleSearchCanceled instead of
                // reporting results.
                if (cancellationRequested)
                {
                    existingShuffles.Clear();
                    cancellationRequested = false;
                    inProgress = false;

                    if (ShuffleSearchCanceled != null)
                        ShuffleSearchCanceled();

                    return;
                }
            }

            inProgress = false;

            // Subscribers receive the live list, not a copy.
            if (AvailableShufflesChanged != null)
                AvailableShufflesChanged(existingShuffles);
        }

        private void OnGlobalShuffleChangedAction(object amountOfSectorsWithShuffles)
        {
            inProgress = false;

            if (GlobalAvailableShufflesChanged != null)
                GlobalAvailableShufflesChanged((int) amountOfSectorsWithShuffles);
        }

        private void DoFindAvailableShuffles()
        {
            // If the grid has not changed since the last scan, the stored list is reported at
            // once, within this call.
            if (lastSearchTime >= grid.lastChangeTime)
            {
                OnShuffleChangedAction(existingShuffles);
                return;
            }
            // The time is stamped before the scan runs. Cancel resets it, so a cancelled scan is
            // not taken as valid results.
            lastSearchTime = Time.realtimeSinceStartup;

            existingShuffles.Clear();
            HardTaskManager.runHardTask(FindAvailableShuffles, OnShuffleChangedAction, grid.currentSector);
        }

        private object GlobalFindAvailableShuffles(object whatever)
        {
            existingShuffles.Clear();

            GridSector currentSec = grid.currentSector;
            // Sectors are activated one at a time. The current sector is switched off first and
            // restored at the end.
            currentSec.DeactiveSector();

            int amountOfSectorsWithShuffles = 0;
            // For example, three sectors with 2, 0 and 5 swaps give a count of 2, and
            // existingShuffles ends up holding all 7 descriptions.
            for (int i = 0; i < grid.sectors.Length; i++)
            {
                grid.sectors[i].ActivateSector();
                int amountOfShufflesInSector = (int) FindAvailableShuffles(grid.sectors[i]);
                if (amountOfShufflesInSector > 0)
                {
                    amountOfSectorsWithShuffles++;
                }
                
                grid.sectors[i].DeactiveSector();
            }
            currentSec.ActivateSector();

            return amountOfSectorsWithShuffles;
        }

        private object FindAvailableShuffles(object o)
        {
            // Takes and returns object to fit runHardTask. The result is the boxed number of
            // descriptions found.
            GridSector sector = o as GridSector;
            int amountOfShuffles = 0;

            if (cancellationRequested)
                return amountOfShuffles;

            try
            {
                for (int col = 0; col < sector.width; ++col)
                {
                    for (int row = 0; row < sector.height; ++row)
                    {
                        // Cancellation is checked once per cell.
                        if (cancellationRequested)
                            return 0;

                        CellPosition sourceCell = sector[col, row];

                        // Directions run from last to first, so for cell (2,3) the target (2,4) is
                        // tested before (3,3).
                        for (int dir = SEARCH_DIRECTIONS.Length - 1; dir >= 0; --dir)
                        {
                            int[] dirV = SEARCH_DIRECTIONS[dir];
                            CellPosition targetCell = sector[col + dirV[0], row + dirV[1]];

                            if (!gridShuffleOperation.IsShuffleAvailable(sourceCell, targetCell)) 
                                continue;
                    
                            // Every strategy that returns a description adds it, so one pair can
                            // yield several entries and raise the count by more than one.
                            for (int strategyIndex = shuffleSearchStrategies.Length - 1; strategyIndex >= 0; --strategyIndex)
                            {
                                BaseShuffleSearchStrategy shuffleSearchStrategy = shuffleSearchStrategies[strategyIndex];
                                ShuffleDescription shuffleDescription = shuffleSearchStrategy.SearchShuffle(sector, sourceCell, targetCell);
                                if (shuffleDescription != null)
                                {
                                    lock (existingShuffles)
                                    {
                                        // The flag is checked again under the lock, so no entry is
                                        // added after Cancel has cleared the list.
                                        if (cancellationRequested)
                                            return 0;

                                        existingShuffles.Add(shuffleDescription);
                                    }
                                    ++amountOfShuffles;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the scan with a count of 0. Entries added before the
                // exception stay in the list.
                DebugConsole.Log("Possible expected exception: " + e, LogType.Error, true);
                return 0;
            }

            return amountOfShuffles;
        }
    }
}
