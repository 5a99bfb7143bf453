/*
 * Adds to the base class's targets every operable unlocked cell in the current sector whose block
 * links with the touched block or has the same model id. This happens only when the touched cell
 * holds a block whose linkBit is neither 0 nor int.MaxValue; otherwise only the base targets are
 * returned.
 */
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.scripts.JewelBay.Helpers;
using Assets.scripts.inGame.boosts;
using System.Collections.Generic;
using UnityEngine;

public class MulticolorBoost : LocalDamagingBoost {
	protected override List<CellPosition> getTargetCellPositions(CellPosition cellPos) {
		List<CellPosition> targetCellPositions = base.getTargetCellPositions(cellPos);

		if (!CheckTargetCellPos(cellPos)) {
			return targetCellPositions;
		}
		if (grid.currentSector == null) {
			return targetCellPositions;
		}
		List<CellPosition> unlockedCellPositionList = grid.currentSector.unlockedCellPositionList;
		// Walks the list from its end, so matches are appended in reverse order.
		for (int i = unlockedCellPositionList.Count - 1; i >= 0; --i) {
			CellPosition targetCellPosition = unlockedCellPositionList[i];
			if (!GridOperationsHelper.IsOperableCellPosition(targetCellPosition)) {
				continue;
			}
			// CheckTargetCellPos has already confirmed that cellPos.cell.block is non-null.
			if (ValidateAsTargetCellPos(targetCellPosition, cellPos.cell.block)) {
				targetCellPositions.Add(targetCellPosition);
			}
		}
		return targetCellPositions;
	}

	public static bool CheckTargetCellPos(CellPosition cellPos) {
		return cellPos != null &&
			cellPos.cell != null &&
			cellPos.cell.block != null &&
			cellPos.cell.block.linkBit != 0 &&
			cellPos.cell.block.linkBit != int.MaxValue;
	}

	/// <summary>
	/// Calls willLink on the candidate with the touched block as argument. A matching model id also
	/// qualifies a block when willLink is false.
	/// </summary>
	public static bool ValidateAsTargetCellPos(CellPosition targetCellPos, Block boosterTargetBlock) {
		return targetCellPos != null &&
			targetCellPos.cell != null &&
			targetCellPos.cell.block != null &&
			 (targetCellPos.cell.block.willLink(boosterTargetBlock) ||
			 targetCellPos.cell.block.blockModel.Id == boosterTargetBlock.blockModel.Id);
	}

	/// <summary>
	/// Walks from the given block through decoratedBlock and returns true at the first layer that
	/// links. A null start gives false.
	/// </summary>
	public static bool CheckDecorated(Block decoratedBlock, Block boosterTargetBlock) {
		while (decoratedBlock != null) {
			if (decoratedBlock.willLink(boosterTargetBlock)) {
				return true;
			}
			decoratedBlock = decoratedBlock.decoratedBlock;
		}
		return false;
	}
}
