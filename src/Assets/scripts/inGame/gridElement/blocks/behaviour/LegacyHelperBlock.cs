/*
 * Picks a grid cell for a helper block to fly to and hit, and coordinates its damage with an
 * optional combo block. Calculating sub-cell damage controllers chooses a target from the
 * unexecuted win conditions, or a nearby random cell if none fits, then locks it. The static
 * activeTargets set is shared by every helper, so one cell is never handed to two helpers. The
 * usual order is: target selection, then SetComboCell, PopComboBlockOutOfCell,
 * PopTargetBlockOutOfCell, DoSubDamage, and Deinit last, which releases the claimed cells. While a
 * target exists, destroySelf raises CanDoFlyEvent instead of destroying the block.
 */
using System.Collections.Generic;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using System;
using Assets.Modules.utils.singletone;
using System.Linq;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.winCondition.getSomeCell;
using UnityEngine;

namespace Assets.Scripts.inGame.gridElement.blocks.behaviour
{
	public class LegacyHelperBlock : MagicCandyBlock
	{
		public enum HelperBlockType
		{
			normal,
			bomb,
			horizontal,
			vertical
		}

		public CellPosition TargetCell { get; protected set; }
		public Block TargetBlock { get; protected set; }

		public CellPosition CellWithComboBlock { get; protected set; }
		public Block ComboBlock { get; protected set; }

		// Static fields to sort targets
		static HashSet<CellPosition> activeTargets = new HashSet<CellPosition>();
		private static BlockModel bucketModel = null;

		protected InGameGrid Grid
		{
			get
			{
				return SceneComponentProvider.GetComponent(typeof(Assets.Scripts.inGame.grid.InGameGrid)) as Assets.Scripts.inGame.grid.InGameGrid;
			}
		}

		/// <summary>
		/// Raised from destroySelf only when a target cell was chosen, so subscribers can run the
		/// flight instead of a plain destruction.
		/// </summary>
		public event Action<LegacyHelperBlock> CanDoFlyEvent;

		/// <summary>
		/// Set just before the base destroy runs, so a repeated destroySelf call returns early
		/// instead of destroying twice.
		/// </summary>
		bool freezeCrunch = false;

		/// <summary>
		/// Clears freezeCrunch before the base model setup, so a block given a new model goes
		/// through the normal destroy path again.
		/// </summary>
		public override void setBlockModel(BlockModel blockModel)
		{
			isDamageSubCellsFirst = false;
			freezeCrunch = false;
			base.setBlockModel(blockModel);
		}

		/// <summary>
		/// Returns the base list unchanged; this override only picks, registers and locks the
		/// target cell.
		/// </summary>
		protected override List<CellPositionDamagingController> GetInternalSubCellPosDmgController(CellPositionDamagingControllerFactory cpDmgControllerFactoy, CellPositionDamagingController cpDmgController, CellPosition myCellPos, Assets.Scripts.inGame.grid.InGameGrid grid, bool makeCarpet)
		{
            Debug.LogError("IMPLEMENT ME: carpet for helper");
			List<CellPositionDamagingController> resultList = base.GetInternalSubCellPosDmgController(cpDmgControllerFactoy, cpDmgController, myCellPos, grid, makeCarpet);

			// Cleared first so that a failed search leaves TargetCell null, which makes
			// destroySelf destroy the helper at once.
			TargetCell = null;

			CellPosition targetPosition = GetTargetPosition();

			if (targetPosition == null)
				return resultList;

			TargetCell = targetPosition;
			// Registering the cell in the shared set removes it from every later GetTargetPosition
			// call until Deinit releases it.
			activeTargets.Add(TargetCell);
			TargetCell.IsLock = true;
			return resultList;
		}

		/// <summary>
		/// Locks the combo cell and adds it to activeTargets, so no helper can pick it as a target.
		/// </summary>
		public void SetComboCell(CellPosition cell)
		{
			CellWithComboBlock = cell;
			CellWithComboBlock.IsLock = true;
			activeTargets.Add(cell);
		}

		/// <summary>
		/// Needs SetComboCell first. The block that SetBlock(null) hands back is kept as ComboBlock
		/// for DoSubDamage.
		/// </summary>
		public void PopComboBlockOutOfCell()
		{
			ComboBlock = CellWithComboBlock.cell.SetBlock(null);
			CellWithComboBlock.IsLock = false;
		}

		/// <summary>
		/// Needs a chosen TargetCell. The cell is unlocked only when a block actually came out; an
		/// empty target stays locked until DoSubDamage.
		/// </summary>
		public void PopTargetBlockOutOfCell()
		{
			TargetBlock = TargetCell.cell.SetBlock(null);

			if (TargetBlock != null)
			{
				TargetCell.IsLock = false;
			}
			else
				Debug.LogError("Dafaq?");
		}

		/// <summary>
		/// A popped combo block moves into the target cell and takes over the decorated block of
		/// whatever it displaces, which is then destroyed. With no target block, the cell is
		/// unlocked before DamageSomeCell, because that method skips locked cells.
		/// </summary>
		public void DoSubDamage()
		{
			if (ComboBlock != null)
			{
				Block prevCellBlock = TargetCell.cell.SetBlock(ComboBlock);
				if (prevCellBlock != null)
					ComboBlock.setDecoratedBlock(prevCellBlock.decoratedBlock);
				DestroySomeBlock(prevCellBlock);
			}
			if (TargetBlock == null)
			{
				TargetCell.IsLock = false;
				DamageSomeCell(TargetCell);
				return;
			}

			DestroySomeBlock(TargetBlock);
		}

		/// <summary>
		/// Must run once the helper is done, or its cells stay in the static set and can never be
		/// targeted again.
		/// </summary>
		public void Deinit()
		{
			if (TargetCell != null)
			{
				activeTargets.Remove(TargetCell);
			}

			if (CellWithComboBlock != null)
			{
				activeTargets.Remove(CellWithComboBlock);
			}

			TargetBlock = null;
			TargetCell = null;
			ComboBlock = null;
			CellWithComboBlock = null;
		}

		public override void destroySelf(bool isSilent = false)
		{
			if (freezeCrunch)
			{
				Debug.LogWarning("Attempt to destroy helper that is being destroyed");
				return;
			}

            // With a target, the helper is not destroyed here: its own cell gets back the
            // decorated block, and the listeners take over.
            if (TargetCell != null)
            {
                CellPosition CP = cellPosition;
                if (CP != null)
                {
                    CP.cell.SetBlock(decoratedBlock);
                }
                
                if (CanDoFlyEvent != null)
                {
                    CanDoFlyEvent(this);
                }
            }
            else 
            { 
				// Otherwise if we should destroy helper immediately - use default scheme
				freezeCrunch = true;
				base.destroySelf();
			}
		}

		/// <summary>
		/// Null-tolerant, because the popped or displaced block may be absent.
		/// </summary>
		private void DestroySomeBlock(Block b)
		{
			if (b == null)
				return;

			b.destroySelf();
		}

		/// <summary>
		/// Locked or null cells are ignored, so callers must unlock the cell first.
		/// </summary>
		private void DamageSomeCell(CellPosition cp)
		{
			if (cp == null || cp.IsLock)
				return;

			CellPositionDamagingControllerFactory damagingControllerFactoy = SceneComponentProvider.GetComponent(typeof(CellPositionDamagingControllerFactory)) as CellPositionDamagingControllerFactory;
			CellPositionDamagingController damageController = damagingControllerFactoy.CreateCellPositionDamagingController(DamageType.Elements, 0);
			damageController.AddCellPos(cp);
			damageController.Damage();
		}

		/// <summary>
		/// Collects candidates from the unexecuted win conditions, drops cells already claimed, and
		/// returns one chosen uniformly at random. With no candidates, it tries a random cell and
		/// then searches outward in rings around it; it returns null if nothing valid is found.
		/// </summary>
		private static CellPosition GetTargetPosition()
		{
			ShuffleInGameCycleController inGameCycleController = SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)) as ShuffleInGameCycleController;
			InGameGrid inGameGrid = SceneComponentProvider.GetComponent(typeof(InGameGrid)) as InGameGrid;

			HashSet<CellPosition> possiblePositions = new HashSet<CellPosition>();

			foreach (var wc in inGameCycleController.CurrentUnexecutedWinConditions)
			{
				if (wc is WinConditionGetSomeBlock)  //any wincondition that might be completed by block damage
				{
					FillBlockPossiblePositions(wc as WinConditionGetSomeBlock, possiblePositions, inGameGrid);
				}
				else if(wc is WinConditionGetSomeCell)
				{
					FillCellPossiblePositions(wc as WinConditionGetSomeCell, possiblePositions, inGameGrid);
				}
                else if (wc is WinConditionPassTheTunnel)
                {
                    FillTunnelPossiblePositions(wc as WinConditionPassTheTunnel, possiblePositions, inGameGrid);
                }
			}

			// Removes cells already claimed by other helpers or combo cells.
			possiblePositions.ExceptWith(activeTargets);

			List<CellPosition> shortList = new List<CellPosition>(possiblePositions);

			if (shortList.Count == 0)
			{
				// Если по каким то причинам не получилось найти клетку для полёта
				// Берём клетку рядом со случайной или любую следующую
				int randCol = UnityEngine.Random.Range(0, inGameGrid.width);
				int randRow = UnityEngine.Random.Range(0, inGameGrid.height);

				CellPosition someCP = inGameGrid[randCol, randRow];

				if (ValidateBlockAsTarget(someCP) && !activeTargets.Contains(someCP))
				{
					return someCP;
				}

				// Ring i covers the cells at distance i around (randCol, randRow), for i up to
				// max(width, height) - 1. On a 9x9 grid from (4,4), ring 1 first tests columns 5
				// and 3 for rows 3 to 5, then column 4 for rows 5 and 3.
				for (int i = 1; i < (inGameGrid.height > inGameGrid.width ? inGameGrid.height : inGameGrid.width); i++)
				{
					for (int j = randRow - i > 0 ? randRow - i : 0; j <= (randRow + i < inGameGrid.height - 1 ? randRow + i : inGameGrid.height - 1); j++)
					{
						someCP = inGameGrid[randCol + i, j];
						if (ValidateBlockAsTarget(someCP) && !activeTargets.Contains(someCP))
						{
							return someCP;
						}
						someCP = inGameGrid[randCol - i, j];
						if (ValidateBlockAsTarget(someCP) && !activeTargets.Contains(someCP))
						{
							return someCP;
						}
					}
					// The start and end are narrowed by one so the ring's corners, already tested
					// in the column pass, are not tested twice.
					for (int j = (randCol - i > 0 ? randCol - i : 0) + 1; j <= (randCol + i < inGameGrid.width - 1 ? randCol + i : inGameGrid.width - 1) - 1; j++)
					{
						someCP = inGameGrid[j, randRow + i];
						if (ValidateBlockAsTarget(someCP) && !activeTargets.Contains(someCP))
						{
							return someCP;
						}
						someCP = inGameGrid[j, randRow - i];
						if (ValidateBlockAsTarget(someCP) && !activeTargets.Contains(someCP))
						{
							return someCP;
						}
					}
				}
				return null;
			}

			return shortList[UnityEngine.Random.Range(0, shortList.Count)];
		}

		private static void FillBlockPossiblePositions(WinConditionGetSomeBlock wc, HashSet<CellPosition> possiblePositions, InGameGrid grid)
		{
		    DebugConsole.Log("FIXME LegacyHelper", LogType.Error, true);
		}

		private static bool ValidateCellPosAsBlocker(CellPosition cp)
		{
			return (cp != null) &&
				   (cp.cell != null) &&
				   (cp.cell.block != null) &&
				   (cp.cell.lifeCount < 0);
		}

		/// <summary>
		/// A target must be unlocked and hold a block with positive lifeCount.
		/// </summary>
		private static bool ValidateBlockAsTarget(CellPosition cp)
		{
			return (cp != null) &&
				   (!cp.IsLock) &&
				   (cp.cell != null) &&
				   (cp.cell.block != null) &&
				   (cp.cell.block.lifeCount > 0);
		}

		private static void FillCellPossiblePositions(WinConditionGetSomeCell wc, HashSet<CellPosition> possiblePositions, InGameGrid grid)
		{
		    DebugConsole.Log("FIXME LegacyHelper", LogType.Error, true);
		}

		private static bool ValidateCellAsTarget(CellPosition cp)
		{
			return (cp != null) &&
				   (cp.cell != null) &&
				   (!cp.IsLock);
		}

		private static bool ValidateCellAsBearTarget(CellPosition cp)
		{
			if (cp == null || cp.cell == null || cp.IsLock)
				return false;

			for (Cell c = cp.cell; c != null; c = c.decoratedCell)
			{
				if (c.lifeCount > 0)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Adds at most one cell per tunnel condition. When falling into the tunnel is forbidden,
		/// it walks the controller's next positions and keeps the first valid one; otherwise it
		/// tests only the adjacent next position.
		/// </summary>
		private static void FillTunnelPossiblePositions(WinConditionPassTheTunnel wc, HashSet<CellPosition> possiblePositions, InGameGrid grid)
		{
		    if (wc.tunnelController.TunnelModel.ForbidFallIntoTunnel)
		    {
                CellPosition    CP  = wc.tunnelController.GetSomeNextPosition();

                while (CP != null)
                {
                    if (ValidateCellPosAsTunnelTarget(CP))
                    {
                        possiblePositions.Add(CP);
                        break;
                    }
                    CP  = wc.tunnelController.GetSomeNextPosition(CP);
                }
		    }
		    else
		    {
                CellPosition    CP  = wc.tunnelController.GetSomeAdjacentNextPosition();
                if (ValidateCellPosAsTunnelTarget(CP))
                {
                    possiblePositions.Add(CP);
                }
		    }
		}

        /// <summary>
        /// Unlike ValidateBlockAsTarget this ignores IsLock; cells claimed by helpers are still
        /// dropped later through activeTargets.
        /// </summary>
        private static bool ValidateCellPosAsTunnelTarget(CellPosition cp)
        {
            return (cp != null) &&
                   (cp.cell != null) &&
                   (cp.cell.block != null) &&
                   (cp.cell.block.lifeCount > 0);
        }
    }
}
