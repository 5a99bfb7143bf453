/*
 * Picks the cells a local damaging boost hits when it is applied to one cell. It adds to the base
 * class's targets every unlocked cell of the current sector whose block the touched block would
 * link with. Both the touched cell and each added cell must pass a model check: every block in the
 * cell's decorator chain must have a model id in a required set. That set is built through the
 * block model bank from the configured model providers and masks. It is rebuilt at Awake and again
 * whenever the bank provider reports a new bank.
 */
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.boosts;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.inGame.boosts.concreteBoosts {
	public class BoostColorRush : LocalDamagingBoost {	
		public List<BlockModelProvider> _requireBlockModels;
		public List<BlockModelComparsionMaskProvider> _requireBlockModelMasks;

		public ModelBankProvider _blockModelBankProvider;

		/// <summary>
		/// Replaced as a whole on each bank update and cleared when no bank is present, so while it
		/// is empty checkCellPos rejects every cell.
		/// </summary>
		private HashSet<int> requireBlockModelsId = new HashSet<int>();
		
		protected override void Awake() {
			base.Awake();

			// Subscribing here lets the id set follow later bank swaps, and the immediate update
			// covers the bank already present.
			_blockModelBankProvider.modelBankChangedEvent += onBlockModelBankChangedEvent;

			updateRequireBlockModelsIdSet();
		}
		
		protected override List<CellPosition> getTargetCellPositions(CellPosition cellPos) {
			List<CellPosition> targetCellPositions = base.getTargetCellPositions(cellPos);

			// If the touched cell fails the model check, the base targets come back unchanged.
			if (!checkCellPos(cellPos)) {
				return targetCellPositions;
			}
		
			Block boosterTargetBlock = cellPos.cell.block;

			
			if (grid.currentSector == null) {
				return targetCellPositions;
			}

			List<CellPosition> unlockedCellPositionList = grid.currentSector.unlockedCellPositionList;
			
			// Walks the list from its end, so matches are appended in reverse list order.
			for (int i = unlockedCellPositionList.Count - 1; i >= 0; --i) {
				CellPosition targetCellPosition = unlockedCellPositionList[i];

				// checkCellPos runs first and rules out a null cell or block before willLink reads
				// it.
				if (checkCellPos(targetCellPosition)
					&& boosterTargetBlock.willLink(targetCellPosition.cell.block)) {

					targetCellPositions.Add(targetCellPosition);
				}
			}
			
			return targetCellPositions;
		}

		private void onBlockModelBankChangedEvent(ModelBankProvider bankProvider, ModelBank prevModelBank) {
			updateRequireBlockModelsIdSet();
		}

		private void updateRequireBlockModelsIdSet() {
			// This is a direct cast, so a bank of another type throws InvalidCastException instead
			// of yielding null.
			BlockModelBank targetBlockModelBank = (BlockModelBank)_blockModelBankProvider.modelBank;

			if (targetBlockModelBank != null) {
				requireBlockModelsId = new HashSet<int>(targetBlockModelBank.getBlockModelsId(
				_requireBlockModels, _requireBlockModelMasks));
				} else {
					requireBlockModelsId.Clear();
				}
		}
		
		private bool checkCellPos(CellPosition cellPos) {
			if (cellPos == null
				|| cellPos.IsLock
				|| cellPos.cell == null
				|| cellPos.cell.block == null) {

				return false;
			}

			// Checks the cell's block and each block reached through decoratedBlock. If any
			// layer's model id is missing from the set, the whole cell fails, even when the outer
			// block matches.
			for(Block curBlock = cellPos.cell.block; curBlock != null; curBlock = curBlock.decoratedBlock) {
				if (!requireBlockModelsId.Contains(curBlock.blockModel.Id)) {
					return false;
				}
			}
			
			return true;
		}
    }
}
