/*
 * A Block that can hold back the damage it spreads to other cells. With
 * delaySubCellPositionsDamage on, GetSubCellPosDmgController stores the damage controllers it
 * builds instead of returning them and locks its own cell; the first non-silent destroySelf then
 * only confirms activity and raises PreDestroyStarted, and the block is destroyed by a later call
 * once both delayed lists are empty, or by DestroySelfForced. onDestroy unlocks cells and damages
 * delayedDamageCellPositions unless ApplyDelayedDamage already did. PrepareForCombo and
 * RestoreAfterCombo turn the delay off for the span of a combo, and setBlockModel resets the
 * per-use flags and lists for each new model.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.shuffle.shuffleCombo;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityEngine.Serialization;

public class MagicCandyBlock : Block
{
	/// <summary>
	/// Raised by the first non-silent destroySelf while the delay is on; the block is not destroyed
	/// at that point.
	/// </summary>
	public event Action<MagicCandyBlock> PreDestroyStarted;

	/// <summary>
	/// Looked up on every access.
	/// </summary>
	protected static BaseInGameCycleController ingameCycleController =>
			SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;

	#region Параметры для сериализации

	/// <summary>
	/// Chooses immediate or held-back sub-cell damage; destroySelf reads it too.
	/// </summary>
	[Header("Задержка подселлов")] public bool delaySubCellPositionsDamage = false;
	[HideInInspector] public CellPosition shuffleCell;

	#endregion

	#region Параметры для Тайминга

	[Header("Тайминги")]
	[Header("Задержка (время на взрыв) конферм активити")]
	public float delayDamageActivityTime = 0.1f;

	[Header("Время на итерацию дамага")]
	public float damageIterT = 0.02f;

	[Header("Задержка перед появление улетающей анимашки")]
	public float delayToStartCircleAnimation = 1f;

	[Header("Время до безусловного проигрывания анимашки")]
	[SerializeField]
	protected float waitToApplayDelayedDamageStart = 4f;
	[SerializeField]
	protected float waitToApplayDelayedDamageDestroy = 4f;
	#endregion

	#region Jobs

	/// <summary>
	/// Held-back controllers; removed as they finish and set to null by onDestroy.
	/// </summary>
	protected List<CellPositionDamagingController> delayedDamagingControllers;
	/// <summary>
	/// Set by the first non-silent destroy; a second call then checks the delayed lists.
	/// </summary>
	protected bool wasAttemptToDestroySelf = false;
	protected CellPosition cachedCellPos;
	/// <summary>
	/// Cells damaged together by ApplyDelayedDamage or, if that never ran, by onDestroy.
	/// </summary>
	protected List<CellPosition> delayedDamageCellPositions;
	protected bool delayedCarpet;
	/// <summary>
	/// Holds the delay setting across a combo.
	/// </summary>
	protected bool prevDelaySubCellPositionsDamage;
	protected bool isAnimating = false;
	protected bool isSubControllersCollected = false;
	/// <summary>
	/// Makes delayed damage fire once, whether from ApplyDelayedDamage or onDestroy.
	/// </summary>
	protected bool ApplyDelayerDamage = false;
	#endregion

	public override void setBlockModel(BlockModel blockModel)
	{
		base.setBlockModel(blockModel);
		wasAttemptToDestroySelf = false;
		isSubControllersCollected = false;
		isAnimating = false;
		isDoubleTapDamaged = true;
		delayedDamagingControllers = new List<CellPositionDamagingController>();
		delayedDamageCellPositions = new List<CellPosition>();
		ApplyDelayerDamage = false;
	}

	public override List<CellPositionDamagingController> GetSubCellPosDmgController(
			CellPositionDamagingControllerFactory cpDmgControllerFactoy,
			CellPositionDamagingController cpDmgController, CellPosition myCellPos,
			InGameGrid grid, bool makeCarpet)
	{
		// Only the first call per model collects controllers; later calls return null.
		if (isSubControllersCollected)
			return null;
		isSubControllersCollected = true;

		var defaultDamageControllers = GetInternalSubCellPosDmgController(cpDmgControllerFactoy, cpDmgController, myCellPos, grid, makeCarpet);

		// Without the delay the caller receives the controllers and runs them now.
		if (!delaySubCellPositionsDamage)
			return defaultDamageControllers;

		if (delayedDamagingControllers != null && delayedDamagingControllers.Count != 0)
		{
			Debug.LogError("Last delayedDamage wasnt applied");
			delayedDamagingControllers.AddRange(defaultDamageControllers);
		}

		// The caller gets null, so nothing runs until the held controllers are used.
		delayedDamagingControllers = defaultDamageControllers;
		cachedCellPos = myCellPos;

		// The own cell stays locked while damage is held; onDestroy unlocks it.
		if (cachedCellPos != null)
			cachedCellPos.IsLock = true;
		return null;
	}

	public override bool damage(DamageType dmgType, bool makeCarpet = false)
	{
		// Marks the block as collapsing for other code unless it already is.
		if (!isCollapsing)
		{
			IsKindaCollapsing = true;
		}
		var dmgDecorator = decoratedBlock;
		// With no lives left, base.damage is skipped: the result needs damageBypass and, if a
		// decorator exists, its damage returning true.
		if (lifeCount == 0)
			return damageBypass && (dmgDecorator == null || dmgDecorator.damage(dmgType, makeCarpet));
		return base.damage(dmgType, makeCarpet);
	}

	/// <summary>
	/// Default is no cells; overrides choose the cells the extra Elements controller damages.
	/// </summary>
	public virtual List<CellPosition> GetAffectedCellPositions(InGameGrid grid, CellPosition myCellPos)
	{
		return new List<CellPosition>();
	}

	public virtual void ApplyDelayedDamage()
	{
		if (ApplyDelayerDamage)
			return;
		ApplyDelayerDamage = true;

		// Uses Match3 damage, while the fallback in onDestroy uses Elements with delayedCarpet.
		ingameCycleController.DamagingManager.DamageCellPositions(delayedDamageCellPositions, DamageType.Match3);
		ApplyDelayedDamageEffects();
	}

	/// <summary>
	/// Skips the delay path entirely.
	/// </summary>
	public void DestroySelfForced(bool isSilent = false)
	{
		IsKindaCollapsing = false;
		base.destroySelf(isSilent);
	}

	public override void destroySelf(bool isSilent = false)
	{
		if (!delaySubCellPositionsDamage)
		{
			base.destroySelf(isSilent);
			return;
		};

		// A silent destroy empties each held controller, unsubscribes, destroys it, then destroys
		// the block; the cell unlock follows in onDestroy.
		if (isSilent)
		{
			if (delayedDamagingControllers != null && delayedDamagingControllers.Count > 0)
			{
				Debug.LogWarning("Destroying block with delayed subCellDamage, unlocking all the cells");
				for (int i = 0; i < delayedDamagingControllers.Count; i++)
				{
					if (!delayedDamagingControllers[i].RemoveAll())
						Debug.LogError("Removing cellPositions from dmgController failed");
					delayedDamagingControllers[i].FinishQueueDamagingEventHandler -= OnDelayedDamageFinished;
					delayedDamagingControllers[i].DestroySelf();
				}
			}

			base.destroySelf(isSilent);
			return;
		};

		// A later call destroys only when both lists are empty; otherwise it logs and the block
		// stays.
		if (wasAttemptToDestroySelf)
		{
			if (delayedDamagingControllers.Count == 0 &&
			    delayedDamageCellPositions.Count == 0)
			{
				base.destroySelf(isSilent);
				return;
			}

			Debug.LogError("Somehow predestroy started multiple times!");
			return;
		};

		// The first call keeps the cycle active, marks the attempt and notifies listeners.
		ingameCycleController.ConfirmActivityFor(GetConfirmActivityTime());
		wasAttemptToDestroySelf = true;
		PreDestroyStarted?.Invoke(this);
	}

	public virtual void PrepareForCombo(AbstractShuffleCombo combo)
	{
		// The saved value is restored by RestoreAfterCombo whatever the combo result.
		prevDelaySubCellPositionsDamage = delaySubCellPositionsDamage;
		delaySubCellPositionsDamage = false;
		combo.ComboCompleted += RestoreAfterCombo;
	}

	public virtual void RestoreAfterCombo(AbstractShuffleCombo combo, bool success)
	{
		// Unsubscribes itself, so each PrepareForCombo restores once.
		combo.ComboCompleted -= RestoreAfterCombo;
		delaySubCellPositionsDamage = prevDelaySubCellPositionsDamage;
	}

	protected virtual void ApplyDelayedDamageEffects()
	{

	}
	#region Methods

	/// <summary>
	/// Overrides can change how long activity is confirmed.
	/// </summary>
	protected virtual float GetConfirmActivityTime()
	{
		return delayDamageActivityTime;
	}

	protected void OnDelayedDamageFinished(CellPositionDamagingController dmgController)
	{
		dmgController.FinishQueueDamagingEventHandler -= OnDelayedDamageFinished;
		// After onDestroy the list is null, so late finish events are ignored.
		if (delayedDamagingControllers == null)
			return;
		delayedDamagingControllers.Remove(dmgController);

		// Runs OnAllDelayedDamagedFinished when the last controller is removed.
		if (delayedDamagingControllers.Count == 0)
			OnAllDelayedDamagedFinished();
	}

	protected void OnAllDelayedDamagedFinished()
	{
	}

	protected virtual List<CellPositionDamagingController> GetInternalSubCellPosDmgController(
			CellPositionDamagingControllerFactory cpDmgControllerFactoy,
			CellPositionDamagingController cpDmgController, CellPosition myCellPos,
			InGameGrid grid, bool makeCarpet)
	{

		// Base controllers plus one Elements controller for the cells GetAffectedCellPositions
		// returns.
		var basicCollection =
				base.GetSubCellPosDmgController(cpDmgControllerFactoy, cpDmgController, myCellPos, grid, makeCarpet);

		var cpDmgController1 = createDamageController(cpDmgControllerFactoy);

		// Keeps a carpet the controller already places and adds one when the caller asks.
		cpDmgController1.placeCarpet = cpDmgController1.placeCarpet || makeCarpet;
		var affected = GetAffectedCellPositions(grid, myCellPos);
		// A null list from an override adds no cells.
		if (affected != null)
			foreach (var cellPosition in affected)
			{
				cpDmgController1.AddCellPos(cellPosition, false);
			};
		basicCollection.Add(cpDmgController1);
		return basicCollection;

	}

	protected virtual CellPositionDamagingController createDamageController(CellPositionDamagingControllerFactory cpDmgControllerFactory)
	{
		var cpDmgController1 =
				cpDmgControllerFactory.CreateCellPositionDamagingController(DamageType.Elements, 0);
		cpDmgController1.AdditionalDelayAfterDamage = damageIterT;
		cpDmgController1.blockEmitter = this;
		return cpDmgController1;
	}

	protected override void onDestroy(bool isSilent = false)
	{
		// Unsubscribes and drops the list so later finish events and repeat calls find nothing.
		if (delayedDamagingControllers != null)
		{
			for (int i = 0; i < delayedDamagingControllers.Count; i++)
			{
				delayedDamagingControllers[i].FinishQueueDamagingEventHandler -= OnDelayedDamageFinished;
			}

			delayedDamagingControllers = null;
		}

		// Releases the lock set in GetSubCellPosDmgController.
		if (cachedCellPos != null)
			cachedCellPos.IsLock = false;

		// If ApplyDelayedDamage never ran, the flag is set first, the cells are unlocked and
		// damaged here.
		if (delayedDamageCellPositions != null && !ApplyDelayerDamage)
		{
			ApplyDelayerDamage = true;
			foreach (var delayedDamageCell in delayedDamageCellPositions)
			{
				delayedDamageCell.IsLock = false;
			}

			ingameCycleController.DamagingManager.DamageCellPositions(delayedDamageCellPositions, DamageType.Elements,
					delayedCarpet);
		}

		// Base destroy runs last, after the delayed work.
		base.onDestroy(isSilent);
	}

	#endregion
}
