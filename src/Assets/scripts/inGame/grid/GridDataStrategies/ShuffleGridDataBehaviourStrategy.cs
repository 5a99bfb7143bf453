/*
 * Decides after each grid update whether the board needs a shuffle and, if it does, runs the
 * shuffle boost. UpdateGridData asks the shuffle data provider to search for available moves, and
 * the provider's AvailableShufflesChanged event brings the result back. The strategy then either
 * completes with false or activates the boost; the boost's completion event deactivates it and
 * completes with true. While the provider is still cancelling a search, update and cancel calls
 * are counted in updateRequests, and the provider's ShuffleSearchCanceled event restarts one
 * search if any request is left.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.boosts.concreteBoosts;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame.shuffle;
using Assets.scripts.inGame.shuffle.shuffleCombo;
using Assets.scripts.JewelBay.Helpers;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.scripts.inGame.grid.GridDataStrategies
{
    [UsedImplicitly]
    public class ShuffleGridDataBehaviourStrategy : GridDataBehaviourStrategy
    {
        [FormerlySerializedAs("_gridOperationHelper")]
        public GridOperationsHelper gridOperationHelper;
        [FormerlySerializedAs("_baseShuffleComboFactoryController")]
        public BaseShuffleComboFactoryController baseShuffleComboFactoryController;
        [FormerlySerializedAs("_shuffleGridDataProvider")]
        public GridDataProviders.GridShuffleDataProvider shuffleGridDataProvider;
        [FormerlySerializedAs("_shuffleBoost")]
        public ShuffleBoost shuffleBoost;

        /// <summary>
        /// Counts updates requested while a provider cancellation is pending, and never goes below
        /// zero. Example: two updates followed by one cancel leave 1, so one new search starts when
        /// the cancellation finishes.
        /// </summary>
        private int updateRequests;

        public List<ShuffleDescription> ExistsShuffles => shuffleGridDataProvider.existingShuffles;

        protected ShuffleInGameCycleController IngameCycleController => (ShuffleInGameCycleController) SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));

        public override void UpdateGridData()
        {
            base.UpdateGridData();

            // A new search cannot start until the previous one has finished cancelling, so the
            // request is queued instead.
            if (shuffleGridDataProvider.cancellationRequested)
            {
                updateRequests++;
                return;
            }

            shuffleGridDataProvider.CalculateShuffles();
        }

        public override void Cancel()
        {
            base.Cancel();

            //cancellation already been requested, decrementing requests
            if(shuffleGridDataProvider.cancellationRequested)
            {
                // Takes back one queued update, the inverse of the increment in UpdateGridData.
                if (updateRequests > 0)
                {
                    updateRequests--;
                }
                return;
            }

            shuffleGridDataProvider.Cancel();
        }

        private void OnShuffleSearchCanceled()
        {
            // With nothing queued, the counter is only clamped to zero; otherwise several queued
            // updates collapse into a single new search.
            if (updateRequests <= 0)
            {
                updateRequests = 0;
                return;
            }

            updateRequests = 0;
            shuffleGridDataProvider.CalculateShuffles();
        }

        private void OnDestroy()
        {
            shuffleBoost.actionCompleteEvent -= OnShuffleBoostActionComplete;
            shuffleGridDataProvider.AvailableShufflesChanged -= OnShuffleListChanged;
        }

        private void OnShuffleBoostActionComplete(Boost boost)
        {
            shuffleBoost.deactivate();
            // Passing true tells the manager that the shuffle changed the grid data.
            OnStrategyComplete(true);
        }

        private void OnShuffleListChanged(List<ShuffleDescription> shuffleDescriptions)
        {
            // A result that arrives after cancellation was requested is dropped without
            // completing.
            if(cancellationRequested)
            {
                return;
            }

            // A shuffle is used only when no moves exist, the game is waiting for the player,
            // nothing is animating or can still happen (no hole left to fill), no magic candy is
            // on the board and the wind animation has not played; in any other case it completes
            // with no change.
            if (ExistsShuffles.Count > 0 ||
                !IngameCycleController.IsUserInterventionAwating ||
                IngameCycleController.IsSomethingHappening() ||
                IngameCycleController.CanSomethingHappen ||
                IsThereAnyMagicCandyBlock() ||
                IngameCycleController.isWindAnimationPlayed)
            {
                OnStrategyComplete(false);
            }
            else
            {
                // Completion is deferred until the boost raises actionCompleteEvent.
                shuffleBoost.activate();
            }
        }

        private void Start()
        {
            shuffleBoost.actionCompleteEvent += OnShuffleBoostActionComplete;
            shuffleGridDataProvider.AvailableShufflesChanged += OnShuffleListChanged;
            shuffleGridDataProvider.ShuffleSearchCanceled += OnShuffleSearchCanceled;
        }

        private bool IsThereAnyMagicCandyBlock()
        {
            List<CellPosition> positions = grid.currentSector.allCellPositionList;
            // Any magic candy in the current sector blocks the shuffle; null positions, cells and
            // blocks are skipped.
            for (int i = positions.Count - 1; i >= 0; i--)
            {
                if (positions[i] != null && positions[i].cell != null && positions[i].cell.block != null && positions[i].cell.block is MagicCandyBlock)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
