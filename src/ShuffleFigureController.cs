/*
 * Links a shuffle figure to one placement cell and, if the figure's model has both a generation
 * rule and a setter, creates bonus blocks from that cell's block and parks them away from view. If
 * no cell is given, the placement is the figure's cell whose block has the highest onFrameChange.
 * The bonus blocks are moved onto the cell, set by the block setter and optionally followed by an
 * explosion. This happens when a registered damaging controller finishes its queue, or at once
 * through ShowBonusBlock.
 */
using System.Collections.Generic;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

public class ShuffleFigureController
{
	private readonly IShuffleFigure figure;
	private readonly CellPosition cellPosPlace;
	private List<Block> bonusBlocks;

	public ShuffleFigureController(IShuffleFigure figure, CellPosition cellPosPlace)
	{
		this.figure = figure;
		if (cellPosPlace != null)
		{
			this.cellPosPlace = cellPosPlace;
		}
		else
		{
			// Only values above 0 count, and ties keep the first cell found; for onFrameChange
			// values 0, 5, 5 the second cell wins. If every value is 0 or below, no cell is
			// chosen.
			var maxFrameChange = 0;
			foreach (var cellPosition in figure.cellPositions)
			{
				if (cellPosition == null || cellPosition.cell == null || cellPosition.cell.block == null)
					continue;
				if (cellPosition.cell.block.onFrameChange <= maxFrameChange) continue;
				maxFrameChange = cellPosition.cell.block.onFrameChange;
				this.cellPosPlace = cellPosition;
			}

			if (this.cellPosPlace == null) Debug.LogWarning("can not find cellPosPlace!");
		}

		if (this.cellPosPlace != null)
		{
			if (this.cellPosPlace.cell != null && this.cellPosPlace.cell.block != null)
			{
				if (figure.figureModel.blockGenerationRule != null && figure.figureModel.blockSetter != null)
				{
					// The new blocks are moved to x = -1000 so they stay out of view until
					// ShowBonusBlocks moves them onto the placement cell.
					bonusBlocks = figure.figureModel.blockGenerationRule.createBlocks(new List<Block>
						{this.cellPosPlace.cell.block});
					bonusBlocks.ForEach(block => { block.transform.position = Vector3.left * 1000f; });
				}
			}
			else
			{
				Debug.LogWarning("bad cellPosPlace!");
			}
		}
	}

	public bool IsBonusFigure => bonusBlocks != null && bonusBlocks.Count > 0;
	public List<Block> BonusBlocks => bonusBlocks;

	public CellPosition CellPosPlace => cellPosPlace;

	/// <summary>
	/// Only moves the blocks onto the placement cell; it does not set them in the grid.
	/// </summary>
	public void ShowBonusBlocks()
	{
		if (cellPosPlace == null || bonusBlocks == null)
			return;
		for (var i = bonusBlocks.Count - 1; i >= 0; i--)
			bonusBlocks[i].transform.position = cellPosPlace.transform.position;
	}

	/// <summary>
	/// The handler removes itself when it fires, so each registration causes exactly one reveal.
	/// </summary>
	public void registerCellPosDmgController(CellPositionDamagingController cellPosDmgController)
	{
		cellPosDmgController.FinishQueueDamagingEventHandler += onFinishQueueDamagingEvent;
	}

	void onFinishQueueDamagingEvent(CellPositionDamagingController sender)
	{
		sender.FinishQueueDamagingEventHandler -= onFinishQueueDamagingEvent;
		ShowBonusBlocks();
		if (cellPosPlace != null && bonusBlocks != null && figure.figureModel.blockSetter != null)
		{
			figure.figureModel.blockSetter.setBlocks(bonusBlocks, cellPosPlace);
			if (figure.figureModel.explFactory != null)
			{
				// The explosion gets the first bonus block's link bit, or -1 when the list is
				// empty.
				var linkBitExpl = bonusBlocks.Count > 0 ? bonusBlocks[0].linkBit : -1;
				var expl = figure.figureModel.explFactory.createExplosion(linkBitExpl);
				if (expl != null)
				{
					expl.transform.position = cellPosPlace.transform.position;
					expl.Explode();
				}
			}
		}
	}

	/// <summary>
	/// Runs the same reveal, set and explosion steps as the finish handler, but right away and
	/// without any controller.
	/// </summary>
	public void ShowBonusBlock()
	{
		ShowBonusBlocks();
		if (cellPosPlace != null && bonusBlocks != null && figure.figureModel.blockSetter != null)
		{
			figure.figureModel.blockSetter.setBlocks(bonusBlocks, cellPosPlace);
			if (figure.figureModel.explFactory != null)
			{
				var linkBitExpl = bonusBlocks.Count > 0 ? bonusBlocks[0].linkBit : -1;
				var expl = figure.figureModel.explFactory.createExplosion(linkBitExpl);
				if (expl != null)
				{
					expl.transform.position = cellPosPlace.transform.position;
					expl.Explode();
				}
			}
		}
	}
}
