/*
 * Applies damage to a list of cell positions as a coroutine. It locks every cell, skips the ones
 * that fail validation, then damages each valid cell, its sub-cells and any qualifying orthogonal
 * neighbours. It can pause between hits, and it unlocks the touched cells at the end. Cells
 * holding target blocks are unlocked after their own delay in a separate coroutine, and all other
 * cells after the main pause. Awake resolves the cycle controller, the grid and the timing
 * parameters from SceneComponentProvider.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Damaging
{
	public class DamagingManager : MonoBehaviour
	{
		private BaseInGameCycleController inGameCycleController;
		private InGameGrid grid;
		private Tweeners.CellPositionDamagingControllerParams damageParams;
		private static bool isSingleDamage = false;

		public DamagingManager()
		{
		}

		/// <summary>
		/// The grid is read from the cycle controller, so that controller must be registered before
		/// this Awake runs; DamageNeighbours depends on the grid.
		/// </summary>
		private void Awake()
		{
			inGameCycleController = SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;
			grid = inGameCycleController.Grid;
			damageParams = SceneComponentProvider.GetComponent(typeof(Tweeners.CellPositionDamagingControllerParams)) as Tweeners.CellPositionDamagingControllerParams;
		}

		/// <summary>
		/// Starts the damage coroutine and returns at once, so callers cannot wait on its end; to
		/// wait, yield on DamageCellPositionsCoroutine instead.
		/// </summary>
		public void DamageCellPositions(List<CellPosition> cellPositions, DamageType damageSourceType = DamageType.Match3, bool placeCarpet = false, bool withBlockDelay = false)
		{
			StartCoroutine(DamageCellPositionsCoroutine(cellPositions, damageSourceType, placeCarpet, false, true));
		}

    /// <summary>
    /// Every cell that gets locked is added either to targetsCells or to simpleCells, so the unlock
    /// passes at the end find it. Neighbours reached by a burst are added to the same two lists.
    /// With withBlockDelay, each hit waits before the next one; fullDelay decides whether unlocking
    /// waits for the configured pauses.
    /// </summary>
    public IEnumerator DamageCellPositionsCoroutine(List<CellPosition> cellPositions, DamageType damageSourceType = DamageType.Match3, bool placeCarpet = false, bool withBlockDelay = false, bool fullDelay = true)
		{
			if (cellPositions == null)
				yield break;

			var makeCarpet = false;
			var isTargetDamaged = false;
      var targetsCells = new List<CellPosition>();
      var simpleCells = new List<CellPosition>();

			// All cells are locked before any damage, including ones that CheckCellPosition later
			// rejects; rejected cells go to simpleCells so the final loop still unlocks them.
			for (var i = cellPositions.Count - 1; i >= 0; i--)
			{
				var cellPos = cellPositions[i];
				cellPos.IsLock = true;
			}

			for (var i = cellPositions.Count - 1; i >= 0; i--)
			{
				CellPosition cp = cellPositions[i];
				if (!CheckCellPosition(cp))
				{
					simpleCells.Add(cp);
					continue;
				}
        // Must run before cp.Damage, because it turns off death explosions on the block's view
        // only for Elements damage.
        CheckForUseExplosions(damageSourceType, cp);

        Block block = null;
				if (cp.cell != null)
					block = cp.cell.block;

				if (block != null && block.IsTarget)
				{
					isTargetDamaged = true;
          targetsCells.Add(cp);
        }
				else
				{
          simpleCells.Add(cp);
        }
        // Blocks with this flag have their sub-cells damaged before the cell itself.
        if (block != null && block.isDamageSubCellsFirst)
					DamageSubCells(cp, damageSourceType, makeCarpet || placeCarpet);

				if (block != null)
				{
					// Pairs with the onFocusIn call that CheckCellPosition made when it accepted
					// this cell.
					block.onFocusOut();
				}

				cp.Damage(damageSourceType, makeCarpet || placeCarpet);

				// A burst spreads to the neighbours from an empty cell, or from a block that
				// allows damage on a near burst.
				if (block == null || block != null && block.allowDamageOnNearBurst)
					DamageNeighbours(cp, block, damageSourceType, targetsCells, simpleCells, ref isTargetDamaged);

				// The pause equals delayBetweenDamage plus the block's own delayAfterDamage; for
				// example 0.01 + 0.2 gives a wait of 0.21. A total of zero or less yields a single
				// frame. ConfirmActivityFor is told the same span before the wait.
				if (withBlockDelay)
				{
					var iterDelay = damageParams.delayBetweenDamage;
					if (block != null)
						iterDelay += block.delayAfterDamage;
					if (inGameCycleController == null)
						yield break;
					inGameCycleController.ConfirmActivityFor(iterDelay);
					if (iterDelay > 0)
						yield return new WaitForSeconds(iterDelay);
					else
						yield return null;
				}
			}
				
			// When a target was hit, TargetDamage is started but not awaited, so the simple cells
			// below are unlocked right away and delayAfterDamage is not used. Without fullDelay,
			// the target cells are unlocked at once with no pause.
			if (fullDelay)
			{
				if (isTargetDamaged)
				{
					StartCoroutine(TargetDamage(targetsCells));
				}
				else
				{
					yield return new WaitForSeconds(damageParams.delayAfterDamage);
				}
			}
			else
			{
				for (int i = targetsCells.Count - 1; i >= 0; i--)
				{
					targetsCells[i].IsLock = false;
				}
			}

			for (int i = simpleCells.Count - 1; i >= 0; i--)
			{
				simpleCells[i].IsLock = false;
			}
		}

    /// <summary>
    /// Runs apart from the main coroutine, so target cells stay locked for delayAfterTargetDamage
    /// after the main pass has ended.
    /// </summary>
    private IEnumerator TargetDamage(List<CellPosition> cellPoses)
    {
      yield return new WaitForSeconds(damageParams.delayAfterTargetDamage);
      for (int i = cellPoses.Count - 1; i >= 0; i--)
      {
        cellPoses[i].IsLock = false;
      }
    }

    /// <summary>
    /// Returns true as soon as any cell can start a carpet; an empty list gives false.
    /// </summary>
    public bool CheckCarpetNecesity(List<CellPosition> cellPositions)
		{
			for (int i = cellPositions.Count - 1; i >= 0; i--)
			{
				if (CarpetCellModel.CanUseCarpetFrom(cellPositions[i]))
					return true;
			}
			return false;
		}

		/// <summary>
		/// A null cell, a cell outside the active sector, a locked cell in single-damage mode, a
		/// damage-forbidden cell or a cell without a grid cell is rejected. An accepted cell's
		/// block receives onFocusIn, which the coroutine balances with onFocusOut.
		/// </summary>
		private bool CheckCellPosition(CellPosition cellPos)
		{
			if (cellPos == null)
				return false;

			if (!cellPos.isInActiveSector)
			{
				DebugConsole.Log("Cant add CellPosition from inactive sector", LogType.Error, true);
				return false;
			}

			if ((isSingleDamage && cellPos.IsLock) || cellPos.isDamageForbidden || cellPos.cell == null)
				return false;

			if (cellPos.cell.block)
				cellPos.cell.block.onFocusIn();

			return true;
		}

		/// <summary>
		/// The set is matched against blockModel.View, not against the block's type.
		/// </summary>
		private readonly static HashSet<string> unUseExplosionsOnDeath = new HashSet<string>
		{
			"blueBlock",
			"cyanBlock",
			"greenBlock",
			"purpleBlock",
			"redBlock",
			"yellowBlock",
		};
		private void CheckForUseExplosions(DamageType damageSourceType, CellPosition cellPosition)
		{
			if (damageSourceType == DamageType.Elements &&
					cellPosition.cell != null && cellPosition.cell.block != null && cellPosition.cell.block.view != null &&
					unUseExplosionsOnDeath.Contains(cellPosition.cell.block.blockModel.View))
						cellPosition.cell.block.view.UseExplosionsOnDeath = false;
		}

		/// <summary>
		/// The block decides which extra cells its damage covers; a null list means there are none.
		/// </summary>
		private void DamageSubCells(CellPosition cp, DamageType damageSourceType, bool makeCarpet)
		{
			var subCellPoses = cp.cell.block.GetDmgCellPositions(cp, makeCarpet, damageSourceType);
			if (subCellPoses == null)
				return;
			for (var i = subCellPoses.Count - 1; i >= 0; i--)
			{
				subCellPoses[i].Damage(damageSourceType, makeCarpet);
			}			
		}

		/// <summary>
		/// A neighbour is damaged if its cell exists and is either empty or holds a block that
		/// accepts near-burst damage from this source and shares a link bit with the damager. An
		/// empty source cell uses short.MaxValue, so every bit up to 0x4000 matches. Example:
		/// damager linkBit 4 against neighbour mask 6 gives 4 &amp; 6 = 4, so it is hit; against
		/// mask 2 it is skipped. Ivy-decorated cells are skipped without being locked.
		/// </summary>
		private CellPosition[] DamageNeighbours(CellPosition cp, Block block, DamageType damageSourceType, List<CellPosition> targetCellPoses, List<CellPosition> simpleCellPoses, ref bool isTargetDamaged)
		{
			CellPosition[] neighbours = grid.GetOrthogonalNeighbourCellPositions(cp, out int neighboursCount);
			var damagingLinkBit = block != null ? block.linkBit : short.MaxValue;
			for (var i = 0; i < neighboursCount; i++)
			{
				if (neighbours[i].cell != null)
				{
					if (neighbours[i].cell.block == null || (
						neighbours[i].cell.block != null
						&& neighbours[i].cell.block.IsDamageOnNearBurst
						&& neighbours[i].cell.block.IsDamageOnNearBurstPossible(damageSourceType)
						&& (neighbours[i].cell.block.IsDamageOnNearBurstLinkBit & damagingLinkBit) != 0
					))
					{
						if (neighbours[i].cell.decoratedCell != null && neighbours[i].cell.decoratedCell.cellModel is IvyCellModel)
							continue;
						neighbours[i].IsLock = true;

            if (neighbours[i].cell != null && neighbours[i].cell.block != null && neighbours[i].cell.block.IsTarget)
            {
              isTargetDamaged = true;
              targetCellPoses.Add(neighbours[i]);
            }
            else
            {
              simpleCellPoses.Add(neighbours[i]);
            }

            // A lantern is locked and listed like any other neighbour. It is damaged only by a
            // basic-coloured block, and it first takes that block's link bit.
            if (neighbours[i].cell.block != null && neighbours[i].cell.block is LanternBlock)
						{
							if (block != null && block.blockModel.IsBasicColored())
							{
								(neighbours[i].cell.block as LanternBlock).SetDamageLinkBit(damagingLinkBit);
								neighbours[i].Damage(damageSourceType, false);
							}
						}
						else
							neighbours[i].Damage(damageSourceType, false);
					}
				}
			}
			return neighbours;
		}
	}
}
