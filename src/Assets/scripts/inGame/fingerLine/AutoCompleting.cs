/*
 * Drops extra bonus blocks onto a grid and later damages a list of positions. setAdditionalBlocks
 * gathers cells in the current sector that hold a block of a target model. calcMagicCandyMap picks
 * up to a maximum number of them, each with a horizontal or vertical orientation. One setBlock
 * coroutine is started per pick, spaced by a delay. Each plays a flying preview, places a block
 * from the matching generation rule, and moves its position from notSettedCellPositions to
 * settedCellPositions. The complete event fires when the last one finishes. damageAdditionalBlocks
 * wraps each position in a damaging controller, damages them one by one and reports completion
 * once every controller has been destroyed. targetBlockModelsId is rebuilt whenever the block
 * model bank changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.modules.utils.pool;
using Assets.Modules.utils.singletone;
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Assets.Scripts.inGame.grid;
using UnityEngine;

namespace Assets.Scripts.inGame.fingerLine
{

	public class AutoCompleting : MonoBehaviour
	{
		/// <summary>
		/// Positions still waiting for their setBlock coroutine; the complete event fires when this
		/// empties.
		/// </summary>
		private List<CellPosition> notSettedCellPositions = new List<CellPosition>();
		/// <summary>
		/// Positions whose setBlock has finished, whether or not a block was actually placed.
		/// </summary>
		private List<CellPosition> settedCellPositions = new List<CellPosition>();
		/// <summary>
		/// Live damaging controllers; each leaves this list in onDestroyEventHandler.
		/// </summary>
		private List<CellPositionDamagingController> cpDmgControllers = new List<CellPositionDamagingController>();
		/// <summary>
		/// Block model ids that make a cell a candidate in isAvailableCellPos.
		/// </summary>
		private HashSet<int> targetBlockModelsId = new HashSet<int>();

		public AbstractBlockGenerationRule hMagicCandyGenerationRule;
		public AbstractBlockGenerationRule vMagicCandyGenerationRule;
		public AbstractBlockSetter blockSetter;
		/// <summary>
		/// Seconds between starting successive setBlock coroutines; the coroutines themselves run
		/// in parallel.
		/// </summary>
		public float settingAdditionalBlockDelay;
		public float damagingAdditionalBlockDelay;

		public BonusForLengthPreview bonusForLengthPreviewPrefab;

		public BlockFactoryController bFactory;

		public List<BlockModelProvider> _targetBlockModels;
		public List<BlockModelComparsionMaskProvider> _targetBlockModelMasks;
		public ModelBankProvider _blockModelBankProvider;

		public Camera myCamera;
		public Camera inGameCamera;

		public Transform previewSrcPos;

		/// <summary>
		/// Receives settedCellPositions, or an empty list when there was nothing to place.
		/// </summary>
		public event Action<AutoCompleting, List<CellPosition>> setAdditionalBlocksCompleteEventHandler;
		public event Action<AutoCompleting, CellPosition> setAdditionalBlockEventHandler;
		public event Action<AutoCompleting> damageAdditionalBlocksCompleteEventHandler;

		public void setAdditionalBlocks(int blockMaxCount, InGameGrid grid)
		{
			List<CellPosition> availabelCellPositions = getAvailabelCellPositions(grid);
			StartCoroutine(_setAdditionalBlocks(availabelCellPositions, blockMaxCount, grid));
		}

		public void damageAdditionalBlocks(List<CellPosition> targetCellPositions, CellPositionDamagingControllerFactory cpDmgControllerFactory)
		{
			StartCoroutine(_damageAdditionalBlocks(targetCellPositions, cpDmgControllerFactory));
		}

		void Awake()
		{
			// The id set is built once here and then kept in step with bank replacements.
			_blockModelBankProvider.modelBankChangedEvent += onBlockModelBankChangedEvent;
			updateTargetBlockModelsIdSet();
		}

		void onBlockModelBankChangedEvent(ModelBankProvider bankProvider, ModelBank prevModelBank)
		{
			updateTargetBlockModelsIdSet();
		}

		void updateTargetBlockModelsIdSet()
		{
			BlockModelBank blockModelBank = (BlockModelBank) _blockModelBankProvider.modelBank;
			if (blockModelBank != null)
			{
				// Ids come from the bank for the configured models and comparison masks; with no
				// bank the set is emptied, so no cell qualifies.
				targetBlockModelsId = new HashSet<int>(blockModelBank.getBlockModelsId(_targetBlockModels, _targetBlockModelMasks));
			}
			else
			{
				targetBlockModelsId.Clear();
			}
		}

		List<CellPosition> getAvailabelCellPositions(InGameGrid grid)
		{
			List<CellPosition> availabelCellPoses = new List<CellPosition>();

			// No current sector gives an empty list, and setAdditionalBlocks then completes at
			// once.
			if (grid.currentSector == null)
				return availabelCellPoses;

			List<CellPosition> cellPositions = grid.currentSector.unlockedCellPositionList;
			// Scans backwards, so the result is in reverse order of unlockedCellPositionList.
			for (int i = cellPositions.Count - 1; i >= 0; i--)
			{
				CellPosition cp = cellPositions[i];
				if (isAvailableCellPos(cp))
				{
					availabelCellPoses.Add(cp);
				}
			}

			return availabelCellPoses;
		}

		bool isAvailableCellPos(CellPosition cellPos)
		{
			// A cell qualifies only if it has a block, that block has no decorated block, and its
			// model id is in targetBlockModelsId.
			return cellPos != null && cellPos.cell != null && cellPos.cell.block != null && cellPos.cell.block.decoratedBlock == null && targetBlockModelsId.Contains(cellPos.cell.block.blockModel.Id);
		}

		IEnumerator _setAdditionalBlocks(List<CellPosition> availabelCellPositions, int blockMaxCount, InGameGrid grid)
		{
			Dictionary<CellPosition, bool> magicCandyMap = calcMagicCandyMap(availabelCellPositions, blockMaxCount, grid);
			// Filled with every chosen position before any setBlock starts, so an early finisher
			// cannot fire the complete event while others are still pending.
			notSettedCellPositions = new List<CellPosition>(magicCandyMap.Keys);
			settedCellPositions = new List<CellPosition>();

			if (notSettedCellPositions.Count <= 0)
			{
				if (setAdditionalBlocksCompleteEventHandler != null)
				{
					setAdditionalBlocksCompleteEventHandler(this, notSettedCellPositions);
				}

				yield break;
			}

			// Each setBlock runs on its own; this loop only staggers their starts.
			foreach (CellPosition dstCellPos in magicCandyMap.Keys)
			{
				StartCoroutine(setBlock(dstCellPos, magicCandyMap[dstCellPos], grid));
				yield return new WaitForSeconds(settingAdditionalBlockDelay);
			}
		}

		/// <summary>
		/// Each round, rows and columns are ranked by how many grid cells hold a block, scanned in
		/// shuffled order. The best row or column that still has a candidate is chosen, with a
		/// random candidate from it. The whole chosen row or column is then removed from the
		/// candidates. The loop stops at blockMaxCount picks, when candidates run out, or when no
		/// line has one. A blockMaxCount of 0 or less gives an empty map.
		/// </summary>
		Dictionary<CellPosition, bool> calcMagicCandyMap(List<CellPosition> availabelCellPositions, int blockMaxCount, InGameGrid grid)
		{
			Dictionary<CellPosition, bool> targetCellPosToBlockIsVertial = new Dictionary<CellPosition, bool>();

			List<CellPosition> tmpCPList = new List<CellPosition>(availabelCellPositions);

			for (int count = 0; count < blockMaxCount && tmpCPList.Count > 0; ++count)
			{
				CellPosition targetCellPosH = null;
				CellPosition targetCellPosV = null;

				int maxRowCpCount = 0;
				int maxColCpCount = 0;

				int[] rowIndexes = new int[grid.height];
				for (int i = 0; i < grid.height; i++)
				{
					rowIndexes[i] = i;
				}
				// The shuffle makes ties random: with the strict comparison below, the first row
				// in shuffled order among equal counts wins.
				CDRandom.ShaffleArray(ref rowIndexes);
				for (int i = 0; i < rowIndexes.Length; i++)
				{
					int cpCount = 0;

					for (int j = 0; j < grid.width; j++)
					{
						CellPosition cp = grid[j, rowIndexes[i]];
						if (cp != null && cp.cell != null && cp.cell.block != null)
						{
							cpCount += 1;
						}

					}

					// Block counts come from the whole grid and do not change between rounds; only
					// the candidate list shrinks.
					if (cpCount > maxRowCpCount)
					{
						List<CellPosition> tmpMaxCpsH = new List<CellPosition>();
						for (int j = 0; j < tmpCPList.Count; ++j)
						{
							if (tmpCPList[j].currentSectorLocalRow == rowIndexes[i])
							{
								tmpMaxCpsH.Add(tmpCPList[j]);
							}
						}

						// A row with more blocks but no remaining candidate is skipped without
						// raising the best count.
						if (tmpMaxCpsH.Count <= 0)
							continue;

						maxRowCpCount = cpCount;
						targetCellPosH = tmpMaxCpsH[CDRandom.RandomValue(0, tmpMaxCpsH.Count)];
					}

				}

				int[] collIndexes = new int[grid.width];
				for (int i = 0; i < grid.width; i++)
				{
					collIndexes[i] = i;
				}
				CDRandom.ShaffleArray(ref collIndexes);
				for (int i = 0; i < collIndexes.Length; i++)
				{
					int cpCount = 0;
					for (int j = 0; j < grid.height; j++)
					{
						CellPosition cp = grid[collIndexes[i], j];
						if (cp != null && cp.cell != null && cp.cell.block != null)
						{
							cpCount += 1;
						}
					}

					if (cpCount > maxColCpCount)
					{
						List<CellPosition> tmpMaxCpsV = new List<CellPosition>();
						for (int j = 0; j < tmpCPList.Count; ++j)
						{
							CellPosition cp = tmpCPList[j];
							if (cp.currentSectorLocalCol == collIndexes[i])
							{
								tmpMaxCpsV.Add(cp);
							}
						}

						if (tmpMaxCpsV.Count <= 0)
							continue;

						maxColCpCount = cpCount;
						targetCellPosV = tmpMaxCpsV[CDRandom.RandomValue(0, tmpMaxCpsV.Count)];
					}

				}

				if (targetCellPosH == null && targetCellPosV == null)
				{
					break;
				}

				CellPosition targetCellPos = null;

				bool isVertical;
				// A side with no target keeps a count of 0 while the other side is above 0, so the
				// chosen target is never null. Example: a best row of 4 blocks against a best
				// column of 3 gives a horizontal pick; 3 against 3 is decided by a coin flip.
				if (maxRowCpCount > maxColCpCount || (maxRowCpCount == maxColCpCount && UnityEngine.Random.value > 0.5f))
				{
					isVertical = false;
					targetCellPos = targetCellPosH;
					// Removing every cell of the chosen row means no later round can pick a
					// candidate from that row.
					for (int i = 0; i < grid.width; ++i)
					{
						CellPosition removeCp = grid[i, targetCellPosH.currentSectorLocalRow];
						if (removeCp != null)
						{
							tmpCPList.Remove(removeCp);
						}
					}
				}
				else
				{
					isVertical = true;
					targetCellPos = targetCellPosV;
					for (int i = 0; i < grid.height; ++i)
					{
						CellPosition removeCp = grid[targetCellPosV.currentSectorLocalCol, i];
						if (removeCp != null)
						{
							tmpCPList.Remove(removeCp);
						}
					}
				}

				targetCellPosToBlockIsVertial.Add(targetCellPos, isVertical);
			}

			return targetCellPosToBlockIsVertial;
		}

		IEnumerator setBlock(CellPosition dstCellPosition, bool isVertical, InGameGrid grid)
		{
			// Waits for the preview flight, about 0.6 s, or continues at once if the preview
			// cannot be shown.
			yield return StartCoroutine(createAndRunBonusForLengthPreview(dstCellPosition));

			// Checked again because the cell may have changed during the preview; a cell that no
			// longer qualifies gets no block but still counts as done.
			if (isAvailableCellPos(dstCellPosition))
			{
				// The vertical rule is used when isVertical is true, the horizontal one otherwise;
				// both build from the cell's current block stack.
				blockSetter.setBlocks(
				isVertical ? vMagicCandyGenerationRule.createBlocks(dstCellPosition.cell.BlockStack) : hMagicCandyGenerationRule.createBlocks(dstCellPosition.cell.BlockStack), 
				dstCellPosition);
				}

			notSettedCellPositions.Remove(dstCellPosition);
			settedCellPositions.Add(dstCellPosition);

			if (setAdditionalBlockEventHandler != null)
			{
				setAdditionalBlockEventHandler(this, dstCellPosition);
			}

			// settedCellPositions is renewed at the start of each call, so it holds only this
			// call's positions.
			if (notSettedCellPositions.Count <= 0 && setAdditionalBlocksCompleteEventHandler != null)
			{
				setAdditionalBlocksCompleteEventHandler(this, settedCellPositions);
			}
		}

		IEnumerator createAndRunBonusForLengthPreview(CellPosition dstCellPosition)
		{
			// Any missing prefab, camera or source transform skips the preview entirely.
			if (bonusForLengthPreviewPrefab == null || myCamera == null || inGameCamera == null || previewSrcPos == null)
			{
				yield break;
			}

			BonusForLengthPreview bonusForLengthPreview = Instantiate<BonusForLengthPreview>(bonusForLengthPreviewPrefab);
			// Converts the source point through screen space, so the preview appears where
			// previewSrcPos shows on myCamera but in inGameCamera's world.
			bonusForLengthPreview.transform.position = inGameCamera.ScreenToWorldPoint(myCamera.WorldToScreenPoint(previewSrcPos.position));
			// A probability of 1 gives full opacity.
			bonusForLengthPreview.setPropability(1f);
			
			yield return new WaitForSeconds(0.1f);
			
			bonusForLengthPreview.flyTo(dstCellPosition.transform.position, 0.5f);
			
			// Matches the 0.5 s flight, so the block is placed after the preview arrives.
			yield return new WaitForSeconds(0.5f);
		}

		/// <summary>
		/// Empties the caller's list as it goes. Positions that a controller refuses are dropped
		/// and that controller is destroyed at once.
		/// </summary>
		IEnumerator _damageAdditionalBlocks(List<CellPosition> targetCellPositions, CellPositionDamagingControllerFactory cpDmgControllerFactory)
		{
			if (targetCellPositions.Count <= 0)
			{
				if (damageAdditionalBlocksCompleteEventHandler != null)
				{
					damageAdditionalBlocksCompleteEventHandler(this);
				}

				yield break;
			}

			while (targetCellPositions.Count > 0)
			{
				CellPositionDamagingController cpDmgController = cpDmgControllerFactory.CreateCellPositionDamagingController(DamageType.AutoComplete, 0);
				CellPosition cp = targetCellPositions[0];
				if (cpDmgController.AddCellPos(cp))
				{
					cpDmgController.DestroyEventHandler += onDestroyEventHandler;
					cpDmgControllers.Add(cpDmgController);
				}
				else
				{
					cpDmgController.DestroySelf();
				}

				targetCellPositions.Remove(cp);
			}

			// If no position was accepted, completion is reported immediately, because no destroy
			// callback will ever come.
			if (cpDmgControllers.Count <= 0)
			{
				if (damageAdditionalBlocksCompleteEventHandler != null)
				{
					damageAdditionalBlocksCompleteEventHandler(this);
				}

				yield break;
			}

			// Iterates over a copy because onDestroyEventHandler removes controllers from
			// cpDmgControllers, possibly while this loop is waiting.
			List<CellPositionDamagingController> _cpDmgControllers = new List<CellPositionDamagingController>(cpDmgControllers);
			foreach (CellPositionDamagingController cpDmgController in _cpDmgControllers)
			{
				cpDmgController.Damage();

				yield return new WaitForSeconds(damagingAdditionalBlockDelay);
			}
		}

		/// <summary>
		/// Unsubscribes and forgets the controller; when the last one is gone, the damage-complete
		/// event fires.
		/// </summary>
		void onDestroyEventHandler(CellPositionDamagingController cpDmgController)
		{
			cpDmgController.DestroyEventHandler -= onDestroyEventHandler;
			cpDmgControllers.Remove(cpDmgController);

			if (cpDmgControllers.Count <= 0 && damageAdditionalBlocksCompleteEventHandler != null)
			{
				damageAdditionalBlocksCompleteEventHandler(this);
			}
		}
	}
}
