/*
 * Spawns crab blocks next to this generator when its counter fires. BankChanged turns the
 * configured movable block providers into a set of accepted model ids and resolves the crab model.
 * GetAvailableCellPositions finds operable neighbour cells holding any of those ids.
 * ApplyCounterAction picks one of those cells at random and places a new crab there, on top of the
 * block already in it. setBlockModel must run first so the target model id is known, and
 * BankChanged must run before the counter fires so the id set and the crab model are filled.
 */
using System.Collections.Generic;
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.Modules.utils;
using Assets.scripts.inGame;
using Assets.Scripts.inGame.grid;
using Assets.scripts.JewelBay.Helpers;
using UnityEngine;

namespace Assets.Scripts.JewelBay.inGame.gridElement.blocks
{
	public class CrabGeneratorBlock : GeneratorBlock
	{
		/// <summary>
		/// Copies the starting counter value, the period and the crab model id from the model; the
		/// cast throws if the model is not a CrabGeneratorBlockModel.
		/// </summary>
		public override void setBlockModel(BlockModel crabBlockModel)
		{
			base.setBlockModel(crabBlockModel);
			this._crabGeneratorBlock = (CrabGeneratorBlockModel)crabBlockModel;
			this.Step = this._crabGeneratorBlock.StartGenerationCounterValue;
			this.Period = this._crabGeneratorBlock.Period;
			this.TargetBlockId = this._crabGeneratorBlock.TargetBlock;
		}

		protected override void ApplyCounterAction()
		{
			HashSet<CellPosition> availableCellPositions = this.GetAvailableCellPositions(this.validTargetGenerationBlocksIds);
			if (availableCellPositions.Count == 0)
			{
				return;
			}
			CellPosition[] array = new CellPosition[availableCellPositions.Count];
			availableCellPositions.CopyTo(array);
			CellPosition cellPosition = null;
			// Only the first element of the random selection is used, because the loop breaks
			// after one item.
			foreach (CellPosition randomCellPosition in CDRandom.GetRandomElements<CellPosition>(1, array))
			{
				cellPosition = randomCellPosition;
				break;
			}
			if (cellPosition == null)
			{
				return;
			}
			// The crab records the generator's position as where it came from. It then wraps the
			// block already in the cell, so that block stays under it in the decorator chain.
			CrabBlock crabBlock = BlockFactory.createBlock(this._targetBlock) as CrabBlock;
			crabBlock.previousCellPosition = this.cellPosition;
			Block block = cellPosition.cell.block;
			crabBlock.setDecoratedBlock(block);
			cellPosition.cell.SetBlock(crabBlock, null, null);
		}

		protected override void BankChanged(ModelBankProvider modelBankProvider, ModelBank modelBank)
		{
			BlockModelBank blockModelBank = modelBankProvider.modelBank as BlockModelBank;
			this.validTargetGenerationBlocksIds.Clear();
			this._targetBlock = (modelBankProvider.modelBank.getModelById(this.TargetBlockId) as BlockModel);
			for (int i = 0; i < this.SupportedMovableBlocks.Count; i++)
			{
				// A mask is used only when the mask list exists, reaches index i and holds an
				// entry there. With three supported blocks and two masks, the third block is
				// matched with no mask.
				BlockModelComparsionMask blockModelComparsionMask = (this.BlockModelComparsionMasks == null || this.BlockModelComparsionMasks.Count - 1 < i || this.BlockModelComparsionMasks[i] == null) ? null : ((BlockModelComparsionMask)this.BlockModelComparsionMasks[i].GetModel(typeof(BlockModelComparsionMask)));
				List<BlockModel> blockModelsFromBank = blockModelBank.GetBlockModelsFromBank(this.SupportedMovableBlocks[i].Model as BlockModel, blockModelComparsionMask);
				List<int> list = new List<int>();
				for (int j = 0; j < blockModelsFromBank.Count; j++)
				{
					list.Add(blockModelsFromBank[j].Id);
				}
				this.validTargetGenerationBlocksIds.UnionWith(list);
			}
		}

		protected override HashSet<CellPosition> GetAvailableCellPositions(HashSet<int> modelsIds)
		{
			HashSet<CellPosition> hashSet = new HashSet<CellPosition>();
			if (this.cellPosition == null)
			{
				return new HashSet<CellPosition>();
			}
			int neighbourCount;
			CellPosition[] neighbourCellPositions = Grid.GetNeighbourCellPositions(this.cellPosition, out neighbourCount);
			List<CellPosition> list = new List<CellPosition>();
			for (int i = 0; i < neighbourCount; i++)
			{
				// The generator's own position is skipped. A neighbour counts if any block in its
				// decorator chain has an accepted id, and the first match ends the inner loop.
				if (!(neighbourCellPositions[i] == this.cellPosition) && GridOperationsHelper.IsOperableCellPosition(neighbourCellPositions[i]))
				{
					for (Block block = neighbourCellPositions[i].cell.block; block != null; block = block.decoratedBlock)
					{
						int id = block.blockModel.Id;
						if (modelsIds.Contains(id))
						{
							list.Add(neighbourCellPositions[i]);
							break;
						}
					}
				}
			}
			hashSet.UnionWith(list);
			return hashSet;
		}

		public List<BlockModelProvider> SupportedMovableBlocks;
	}
}
