/*
 * Pre-win step that finds grid cells holding configured bonus blocks and damages them with
 * auto-complete damage. Bonus block ids are gathered once, on the first Init, from the model
 * providers and optional comparison masks through the block model bank. Each run waits for modal
 * blobs to close and for the board to be idle. It then damages every matching cell, or it records
 * an empty pass when none exist. Two counters limit repetition: the remaining explosion iterations
 * and the consecutive empty passes; Rearm lets other pre-win actions reset them.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame.grid;
using UnityEngine;
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;

namespace Assets.scripts.inGame.InGameCycleController
{
	public class PreWinElementsExploder: BasePreWinAction
	{
		/// <summary>
		/// Caps consecutive passes that find nothing; CheckForActionAvailability compares
		/// _nothingToExplodeCount against it.
		/// </summary>
		[SerializeField, Tooltip("Максимум итераций взрываний (первичных)")]
		protected int _maxBonusBlockExplosions = 3;

		/// <summary>
		/// Starting iteration budget, set in ExternalInit; each pass that damages something spends
		/// one.
		/// </summary>
		[SerializeField, Tooltip("Максимум итераций взрываний (всех)")]
		protected int _maxBonusBlockExplosionsAll = 12;
	
		[SerializeField, Header("ElementsExploder"), Tooltip("Блоки для взрывания")]
		protected BlockModelProvider[] _bonusBlocks;

		/// <summary>
		/// Matched by index to _bonusBlocks; a missing, null or empty entry means that block model
		/// is looked up without a mask.
		/// </summary>
		[SerializeField, Tooltip("INITME")]
		protected BlockModelComparsionMaskProvider[] _bonusBlockMasks;

        protected int _nothingToExplodeCount = 0;
        protected int _bonusBlockExplosionIteration;

        protected HashSet<int> _bonusBlockIdSet;

        public override void ExternalInit()
        {
            base.ExternalInit();

            // When the debug flag DisableInGameAutoComplete is set, the budget starts at zero, so
            // the action is unavailable until Rearm gives it a positive count.
            _bonusBlockExplosionIteration = DebugModel.DisableInGameAutoComplete ? 0 : _maxBonusBlockExplosionsAll;
        }

        /// <summary>
        /// A count of zero or below leaves the iteration budget unchanged and only clears the
        /// empty-pass streak. For example, Rearm() after three empty passes makes the action
        /// available again if iterations remain.
        /// </summary>
        public void Rearm(int newIterationCount = -1)
        {
            if (newIterationCount > 0)
            {
                _bonusBlockExplosionIteration = newIterationCount;
            }

            _nothingToExplodeCount = 0;
        }

        protected override bool CheckForActionAvailability()
        {
            // With the defaults, a budget of 12 and three empty passes in a row make this false
            // even though iterations remain.
            return _bonusBlockExplosionIteration > 0 &&
                   _nothingToExplodeCount < _maxBonusBlockExplosions;
        }

        protected override void Init(System.Action<BasePreWinAction> completionCallback)
        {
            base.Init (completionCallback);

            // The id set is built only once, so later changes to _bonusBlocks or the masks are not
            // picked up.
            if (_bonusBlockIdSet == null)
            {
                InitBonusBlockIdSet();
            }
        }

        protected override void StartAction()
        {
            StartCoroutine(WaitAndDestroyAllBonusBlocks());
        }

        protected virtual IEnumerator WaitAndDestroyAllBonusBlocks()
        {
            while (_blobManager != null && _blobManager.IsModalOnTop)
            {
                yield return null;
            }

            WaitTillNothingIsHappening(DestroyAllBonusBlock);
        }

        protected virtual void AllBonusBlocksDestroyedEvent(CellPositionDamagingController sender)
        {
            sender.FinishQueueDamagingEventHandler -= AllBonusBlocksDestroyedEvent;
            OnActionCompleted();
        }

        protected virtual void DestroyAllBonusBlock()
        {
            // Passes at least 0.3 s, or the frame time if that is longer, to ConfirmActivity.
            ConfirmActivity(Mathf.Max(Time.deltaTime, .3f));

            List<Block> blocks;
            List<CellPosition> list = FindCellPositionsWithBonusBlocks(out blocks);
            // An empty pass completes at once and does not spend an iteration.
            if (list.Count <= 0)
            {
                _nothingToExplodeCount++;
                OnActionCompleted();
                return;
            }

            _bonusBlockExplosionIteration--;
            // A pass that finds blocks resets the streak, so the cap counts only consecutive
            // misses.
            _nothingToExplodeCount = 0;
            OnTargetBlocksDefined(blocks);

			StartCoroutine(DamagingCoroutine(list));
        }

		protected virtual IEnumerator DamagingCoroutine(List<CellPosition> list)
        {
			// The action completes only after the damaging coroutine has finished.
			yield return ingameCycleController.DamagingManager.DamageCellPositionsCoroutine(list, DamageType.AutoComplete, false, false, true);

            OnActionCompleted();
        }

        protected virtual void OnTargetBlocksDefined(List<Block> blocks)
        {
            
        }
        
        protected virtual List<CellPosition> FindCellPositionsWithBonusBlocks(out List<Block> blocks)
        {
            InGameGrid grid = ingameCycleController.Grid;
            List<CellPosition> result = new List<CellPosition>();
            blocks = new List<Block>();

            List<CellPosition> cellPositions = grid.currentSector.allCellPositionList;
            for (int i = 0; i < cellPositions.Count; i++)
            {
                CellPosition cp = cellPositions[i];
                if (cp.cell == null || cp.cell.block == null)
                {
                    continue ;
                }

                // Walks the decorator chain from the top block down. The first bonus layer found
                // is recorded and the walk stops, so each cell appears at most once and result and
                // blocks stay index-aligned.
                for (Block block = cp.cell.block; block != null;
                    block = block.decoratedBlock)
                {
                    if (!_bonusBlockIdSet.Contains(block.blockModel.Id))
                    {
                        continue ;
                    }

                    result.Add(cp);
                    blocks.Add(block);
                    break ;
                }
            }

            return result;
        }

        protected virtual void InitBonusBlockIdSet()
        {
            _bonusBlockIdSet = new HashSet<int>();

            for (int i = 0; i < _bonusBlocks.Length; i++)
            {
                BlockModel bonusBlockModel = (BlockModel)_bonusBlocks[i].GetModel(typeof(BlockModel));

                BlockModelComparsionMask compMask = null;
                if (_bonusBlockMasks.Length > i)
                {
                    BlockModelComparsionMaskProvider compMaskProvider =
                        _bonusBlockMasks[i];
                    if (compMaskProvider != null && compMaskProvider.Model != null)
                    {
                        compMask =
                            (BlockModelComparsionMask)compMaskProvider.GetModel(
                                typeof(BlockModelComparsionMask));
                    }
                }

                // Every id the bank returns for this model and mask is added; the set drops
                // duplicates across entries.
                List<int> ids = ingameCycleController.BlockModelBank.getBlockModelsId(
                    bonusBlockModel, compMask);
                for (int j = 0; j < ids.Count; j++)
                {
                    int id = ids[j];
                    _bonusBlockIdSet.Add(id);
                }
            }
        }
	}
}
