/*
 * Runs a helper block whose destruction is put off. The first destroySelf picks a target cell from
 * the level's unfinished win conditions and starts helperBlockEffect toward it instead of
 * destroying the block. Only a later destroySelf, reached after OnEffectCompleted or when no
 * target exists, gets to base destruction. Candidates come from one filler per win-condition type,
 * minus reserved positions, with any live non-forbidden block as fallback, and one is picked at
 * random. The static activeTargets set is shared by every helper, so helpers launched together
 * each reserve a different position until their effect completes.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.gridElement.blocks.view;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.winCondition;
using Assets.Scripts.inGame.winCondition.getSomeCell;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.gridElement.blocks.view;
using UnityEngine;

namespace Assets.Scripts.inGame.gridElement.blocks.behaviour {
	public class HelperBlock : MagicCandyBlock
	{
		/// <summary>
		/// While its effectIsActive is true, destroySelf refuses to run.
		/// </summary>
		public InGame.HelperBlockEffect helperBlockEffect;
		/// <summary>
		/// Forwarded to StartEffect; set from the damage pipeline in
		/// GetInternalSubCellPosDmgController, or directly by a spawner before it calls
		/// destroySelf.
		/// </summary>
		public bool makeCarpet = false;
		/// <summary>
		/// Once true, the next destroySelf skips the target search and destroys the block for real.
		/// </summary>
		bool effectCompleted = false;
		/// <summary>
		/// Set just before base destruction so any further destroySelf call is ignored with a
		/// warning.
		/// </summary>
		bool freezeCrunch = false;
		CellPosition currentTarget = null;
		
		protected InGameGrid Grid => (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid));

		
		/// <summary>
		/// Clears every per-run flag before the base applies the model, so a block given a new
		/// model holds no reserved target and can again put off its destruction.
		/// </summary>
		public override void setBlockModel(BlockModel blockModel)
		{
			isDamageSubCellsFirst = false;
			freezeCrunch = false;
			makeCarpet = false;
			effectCompleted = false;
			currentTarget = null;
			base.setBlockModel(blockModel);			
		}

		/// <summary>
		/// Releases the reservation and marks the effect done, then calls destroySelf, which now
		/// goes straight to base destruction. helperBlockEffect.effectIsActive must already be
		/// false here, or that call only logs a warning and the block stays.
		/// </summary>
		public void OnEffectCompleted()
		{
			activeTargets.Remove(currentTarget);
			effectCompleted = true;
			currentTarget = null;
			destroySelf(false);
		}

		/// <summary>
		/// The gates run in this order: already being destroyed, then effect still running, then
		/// either destroy for real or start an effect and return. isSilent is not used; base always
		/// receives false.
		/// </summary>
		public override void destroySelf(bool isSilent = false)
		{
			if (freezeCrunch)
			{
				DebugConsole.Log("Attempt to destroy helper that is being destroyed", LogType.Warning, true);
				return;
			}

			if (helperBlockEffect.effectIsActive)
			{
				DebugConsole.Log("Attempt to destroy helper with active effect", LogType.Warning, true);
				return;
			}

			// The || short-circuits, so TryStartEffect runs only on the first pass; if it finds no
			// target the helper is destroyed at once.
			if (effectCompleted || !TryStartEffect())
			{
				freezeCrunch = true;
				base.destroySelf(false);
			}
		}

		/// <summary>
		/// Records the carpet flag handed in by the damage controller so a later TryStartEffect
		/// forwards it.
		/// </summary>
		protected override List<CellPositionDamagingController> GetInternalSubCellPosDmgController(
			CellPositionDamagingControllerFactory cpDmgControllerFactoy,
			CellPositionDamagingController cpDmgController, CellPosition myCellPos, InGameGrid grid, bool makeCarpet)
		{
			this.makeCarpet = makeCarpet;
			return base.GetInternalSubCellPosDmgController(cpDmgControllerFactoy, cpDmgController, myCellPos, grid, makeCarpet);
		}

		/// <summary>
		/// Reserves the target before starting, so any helper searching after this one excludes it.
		/// It then puts decoratedBlock back into this block's cell, so the cell no longer holds the
		/// helper while the effect runs.
		/// </summary>
		bool TryStartEffect()
		{
			var targetPosition = GetTargetPosition();
			if (targetPosition == null)
			  return false;
			activeTargets.Add(targetPosition);
			currentTarget = targetPosition;
			var myPos = cellPosition;
			if (myPos != null)
			{
				myPos.cell.SetBlock(decoratedBlock);
			}
			
			helperBlockEffect.StartEffect(targetPosition, this, this.view as HelperBlockView, makeCarpet);
			return true;
		}

		/// <summary>
		/// Positions reserved by helpers with a running effect; added in TryStartEffect, removed in
		/// OnEffectCompleted.
		/// </summary>
		static HashSet<CellPosition> activeTargets = new HashSet<CellPosition>();

		static BlockModel bucketModel = null;

		/// <summary>
		/// Blocks showing any of these views are rejected by every filler and validator below.
		/// </summary>
		static HashSet<string> forbiddenBlockViews = new HashSet<string>()
		{
			"rockBlockView3",
			"rockBlockView2",
			"rockBlockView1",
			"movesChangeBlockView"
		};

		/// <summary>
		/// Each unexecuted win condition goes to the first matching type in this chain, so the
		/// order of the checks decides its filler. Example: three candidates with one reserved
		/// leaves two, and Random.Range(0, 2) returns index 0 or 1.
		/// </summary>
		static CellPosition GetTargetPosition()
		{
			var currentCycle = (Assets.scripts.inGame.InGameCycleController.BaseInGameCycleController)SceneComponentProvider.GetComponent(typeof(Assets.scripts.inGame.InGameCycleController.BaseInGameCycleController));
			var grid = (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid));
			HashSet<CellPosition> possiblePositions = new HashSet<CellPosition>();
			foreach (var wc in currentCycle.CurrentUnexecutedWinConditions)
			{
				if (wc is WinConditionGetSomeBlock)
				{
					FillBlockPossiblePositions(wc as WinConditionGetSomeBlock, possiblePositions, grid);
				}
				else if (wc is WinConditionMakeSomeCell)
				{
					FillMakeCellPossiblePositions(wc as WinConditionMakeSomeCell, possiblePositions, grid);
				} 
				else if (wc is WinConditionGetSomeCell)
				{
					FillCellPossiblePositions(wc as WinConditionGetSomeCell, possiblePositions, grid);
				}
				else if (wc is WinConditionPassTheTunnel)
				{
					FillTunnelPossiblePositions(wc as WinConditionPassTheTunnel, possiblePositions, grid);
				}
			}

			possiblePositions.ExceptWith(activeTargets);

			if (possiblePositions.Count == 0)
			{
				FillAnyPossiblePositions(possiblePositions, grid);
				possiblePositions.ExceptWith(activeTargets);
			}

			if (possiblePositions.Count == 0)
			{
				return null;
			}

			// HashSet has no indexer, so the candidates are copied to a list for the random pick.
			var ppl = new List<CellPosition>(possiblePositions);
			return ppl[Random.Range(0, ppl.Count)];
		}

		/// <summary>
		/// Handles target models with negative LifeCount through what sits in the cell. A live,
		/// non-forbidden block there is taken directly. Otherwise the cpFallTo chain is walked,
		/// adding every valid target and stopping at the first blocker. Other models add each cell
		/// that contains them and passes ValidateBlockAsTarget.
		/// </summary>
		static void FillBlockPossiblePositions(WinConditionGetSomeBlock wc, HashSet<CellPosition> possiblePositions, InGameGrid grid)
		{
			var cells = grid.currentSector.unlockedCellPositionList;
			var targetBlocks = wc.TargetBlocks;
			for (int i = targetBlocks.Count - 1; i >= 0; --i)
			{
				var tmpBlockModel = targetBlocks[i];
				if (tmpBlockModel.LifeCount < 0)
				{
					for (int j = cells.Count - 1; j >= 0; --j)
					{
						var cp = cells[j];
						if (!cp.ContainsBlock(tmpBlockModel))
						{
							continue;
						}

						if (cp.cell.block.lifeCount > 0 && !forbiddenBlockViews.Contains(cp.cell.block.blockModel.View))
						{
							possiblePositions.Add(cp);
						}
						else
						{
							// A position that is both a valid target and a blocker is added and
							// the walk goes on, because the target check runs first.
							for (CellPosition tmpCp = cp.cpFallTo; tmpCp != null; tmpCp = tmpCp.cpFallTo)
							{
								if (ValidateBlockAsTarget(tmpCp))
								{
									possiblePositions.Add(tmpCp);
								}
								else if (ValidateCellPosAsBlocker(tmpCp))
								{
									break;
								}
							}
						}
					}
				}
				else
				{
					for (int j = cells.Count - 1; j >= 0; --j)
					{
						if (cells[j].ContainsBlock(tmpBlockModel) && ValidateBlockAsTarget(cells[j]))
						{
							possiblePositions.Add(cells[j]);
						}
					}
					// For this target model, cells holding "torvorio_bucket" are also valid candidates.
					if (tmpBlockModel.View == "purpleBlock")
					{
						if (bucketModel == null)
						{
							bucketModel = new BlockModel()
							{
								View = "torvorio_bucket"
							};
						}
						for (int j = cells.Count - 1; j >= 0; --j)
						{
							var cp = cells[j];
							if (cp.cell != null && cp.cell.block != null &&  cp.ContainsBlock("torvorio_bucket") && !forbiddenBlockViews.Contains(cp.cell.block.blockModel.View))
							{
								possiblePositions.Add(cp);
							}
						}
					}
				}
				
			} 
		}

		/// <summary>
		/// Stops the walk when the position holds a block and its cell, not the block, has a
		/// negative life count.
		/// </summary>
		static bool ValidateCellPosAsBlocker(CellPosition cp)
		{
			return cp != null && cp.cell != null && cp.cell.block != null && cp.cell.lifeCount < 0;
		}

		static bool ValidateBlockAsTarget(CellPosition cp)
		{
			return cp != null && !cp.IsLock && cp.cell != null && cp.cell.block != null && 
			       cp.cell.block.lifeCount > 0 &&
			       !forbiddenBlockViews.Contains(cp.cell.block.blockModel.View);
		}

		/// <summary>
		/// Adds each position with a cell that lacks any one target cell; no block check is made,
		/// so empty positions qualify. Example: with targets A and B, a position holding only A is
		/// added because it lacks B.
		/// </summary>
		static void FillMakeCellPossiblePositions(WinConditionMakeSomeCell wc, HashSet<CellPosition> possiblePositions, InGameGrid grid)
		{
			if (grid.currentSector == null)
			{
				return;
			}
			var cells = grid.currentSector.unlockedCellPositionList;
			var targetCells = wc.TargetCells;
			for (int i = targetCells.Count - 1; i >= 0; --i)
			{
				for (int j = cells.Count - 1; j >= 0; --j)
				{
					if (cells[j].cell == null)
					{
						continue;
					}

					if (!cells[j].ContainsCell(targetCells[i]))
					{
						possiblePositions.Add(cells[j]);
					}
				}
			}
		}

		static void FillCellPossiblePositions(WinConditionGetSomeCell wc, HashSet<CellPosition> possiblePositions, InGameGrid grid)
		{
			var targetCells = wc.TargetCells;
			var cells = grid.currentSector.unlockedCellPositionList;
			
			for (int i = targetCells.Count - 1; i >= 0; --i)
			{
				// For bear targets, each non-grid cell in the active sector adds only the first
				// valid position found scanning its observing list from the end.
				if (wc.TargetCells[i] is Assets.scripts.inGame.BearCellModel)
				{
					var nonGridCells = grid.nonGridCells;
					for (int j = nonGridCells.Count - 1; j >= 0; --j)
					{
						if (nonGridCells[j].cellPosition == null ||
						    !nonGridCells[j].cellPosition.isInActiveSector)
						{
							continue;
						}
						var list = nonGridCells[j].ObservingCellPositions;
						for (int k = list.Count - 1; k >= 0; --k)
						{
							if (ValidateCellAsBearTarget(list[k]))
							{
								possiblePositions.Add(list[k]);
								break;
							}
						}
					}
				}
				else
				{
					for (int j = cells.Count - 1; j >= 0; --j)
					{
						if (cells[j].ContainsCell(targetCells[i]) && ValidateCellAsTarget(cells[j]))
						{
							possiblePositions.Add(cells[j]);
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike block targets, a position with no block qualifies.
		/// </summary>
		static bool ValidateCellAsTarget(CellPosition cp)
		{
			return cp != null && cp.cell != null && 
			       !cp.IsLock && 
			       (cp.cell.block == null || !forbiddenBlockViews.Contains(cp.cell.block.blockModel.View));
		}

		/// <summary>
		/// Accepts the position if any layer of the decoratedCell chain has positive life. Example:
		/// a top cell with lifeCount 0 decorating a cell with lifeCount 2 returns true.
		/// </summary>
		static bool ValidateCellAsBearTarget(CellPosition cp)
		{
			if (cp == null || cp.cell == null || cp.IsLock)
			{
				return false;
			}

			if (cp.cell.block != null && forbiddenBlockViews.Contains(cp.cell.block.blockModel.View))
			{
				return false;
			}
			
			for (var myCell = cp.cell; myCell != null; myCell = myCell.decoratedCell)
			{
				if (myCell.lifeCount > 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Adds at most one position per tunnel condition. With ForbidFallIntoTunnel it takes the
		/// first valid one along the GetSomeNextPosition chain; otherwise it takes the adjacent
		/// next position, if valid.
		/// </summary>
		static void FillTunnelPossiblePositions(WinConditionPassTheTunnel wc, HashSet<CellPosition> possiblePositions, InGameGrid grid)
		{
			if (wc.tunnelController.TunnelModel.ForbidFallIntoTunnel)
			{
				CellPosition cp = wc.tunnelController.GetSomeNextPosition();
				while (cp != null)
				{
					if (ValidateCellPosAsTunnelTarget(cp))
					{
						possiblePositions.Add(cp);
						break;
					}

					cp = wc.tunnelController.GetSomeNextPosition(cp);
				}
			}
			else
			{
				var adjCp = wc.tunnelController.GetSomeAdjacentNextPosition();
				if (ValidateCellPosAsTunnelTarget(adjCp))
				{
					possiblePositions.Add(adjCp);
				}
			}
		}

		/// <summary>
		/// Same test as ValidateBlockAsTarget but without the lock check.
		/// </summary>
		static bool ValidateCellPosAsTunnelTarget(CellPosition cp)
		{
			return cp != null && cp.cell != null && cp.cell.block != null &&
			       cp.cell.block.lifeCount > 0 &&
			       !forbiddenBlockViews.Contains(cp.cell.block.blockModel.View);
		}

		static void FillAnyPossiblePositions(HashSet<CellPosition> possiblePositions, InGameGrid grid)
		{
			if (grid.currentSector == null)
			{
				return;
			}
			var cells = grid.currentSector.unlockedCellPositionList;
			for (int i = cells.Count - 1; i >= 0; i--)
			{
				var cp = cells[i];
				if (cp.cell != null && cp.cell.block != null &&  cp.cell.block.lifeCount > 0 && !forbiddenBlockViews.Contains(cp.cell.block.blockModel.View))
				{
					possiblePositions.Add(cells[i]);
				}
			}
		}
	}
}
