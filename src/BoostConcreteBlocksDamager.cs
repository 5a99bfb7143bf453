/*
 * Activating this boost damages, in one pass, every bare block in the current sector's unlocked
 * cells whose model id is in a target set. That set is built from the configured providers and
 * masks and kept in step with the model bank. Targets are queued on a damaging controller from the
 * factory. The controller's finish event drops the reference and completes the action. While a
 * controller is still held, a new activation logs a warning and breaks the boost. With no targets,
 * the boost breaks without being used.
 */
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Boost, который разрушает все бетонные блоки на полю.
/// </summary>
public class BoostConcreteBlocksDamager : Boost { 
	
	[Space]

	public CellPositionDamagingControllerFactory _cellPosDmgControllerFactory;
	public InGameGrid _grid;
	
	public List<BlockModelProvider> _targetBlockModels;
	public List<BlockModelComparsionMaskProvider> _targetBlockModelMasks;

	public ModelBankProvider _blockModelBankProvider;

	[Space]

	public float _collapseSolverCallDelay = 1.5f;

	/// <summary>
	/// Rebuilt on each bank change and cleared when there is no bank; while it is empty, no cell is
	/// a target.
	/// </summary>
	private HashSet<int> targetBlockModelsId = new HashSet<int>();
	/// <summary>
	/// Non-null from a successful activation until the finish event or deactivation releases it.
	/// </summary>
	private CellPositionDamagingController cellPosDmgController;

	protected override void Awake() {
		base.Awake();
		
		_blockModelBankProvider.modelBankChangedEvent += onBlockModelBankChangedEvent;

		updateTargetBlockModelsIdSet();
	}

	public override void activate() {
		base.activate();

		// Guards against starting a second damage run while the previous controller is still held.
		if (cellPosDmgController != null) {
			Debug.LogWarning("cellPosDmgController != null");
			breakeSelf();
			
			return;
		}

		List<CellPosition> targetCellPositions = getTargetCellPositions();

		if (targetCellPositions.Count > 0) {
			cellPosDmgController = _cellPosDmgControllerFactory.CreateCellPositionDamagingController(
				DamageType.Boost);

			// Subscribing before Damage lets a finish event raised during the Damage call still
			// reach the handler.
			cellPosDmgController.FinishQueueDamagingEventHandler += onFinishQueueDamagingEvent;

			targetCellPositions.ForEach(cellPos => {
				cellPosDmgController.AddCellPos(cellPos);
			});
				
			cellPosDmgController.Damage(false);

			// Counted as used only when at least one cell was queued.
			onUsing();
		}
		else {
			breakeSelf();
		}
	}

	protected override void onDeactivate() {
		base.onDeactivate();

		// A controller that is still damaging is left alone, and its finish event releases it
		// later.
		if (cellPosDmgController != null && !cellPosDmgController.Damaging) {
			cellPosDmgController.FinishQueueDamagingEventHandler -= onFinishQueueDamagingEvent;
			cellPosDmgController.Reset();
			cellPosDmgController.DestroySelf();
			cellPosDmgController = null;
		}
	}

	private void onBlockModelBankChangedEvent(ModelBankProvider bankProvider, ModelBank prevModelBank) {
		updateTargetBlockModelsIdSet();
	}

	private void updateTargetBlockModelsIdSet() {
		BlockModelBank targetBlockModelBank = (BlockModelBank)_blockModelBankProvider.modelBank;

		if (targetBlockModelBank != null) {
			targetBlockModelsId = new HashSet<int>(targetBlockModelBank.getBlockModelsId(
				_targetBlockModels, _targetBlockModelMasks));
		} else {
			targetBlockModelsId.Clear();
		}
	}

	private List<CellPosition> getTargetCellPositions() {
		List<CellPosition> targetCellPositions = new List<CellPosition>();

		if (_grid.currentSector == null) {
			return targetCellPositions;
		}

		List<CellPosition> unlockedCellPositionList = _grid.currentSector.unlockedCellPositionList;

		for (int i = unlockedCellPositionList.Count - 1; i >= 0; i--) {
			CellPosition cellPos = unlockedCellPositionList[i];

			// A block that wraps another through decoratedBlock is skipped, so a matching model
			// under a decorator is left undamaged.
			if (cellPos == null
				|| cellPos.cell == null
				|| cellPos.cell.block == null
				|| cellPos.cell.block.decoratedBlock != null) {

				continue;
			}

			if (targetBlockModelsId.Contains(cellPos.cell.block.blockModel.Id)) {
				targetCellPositions.Add(cellPos);
			}
		}

		return targetCellPositions;
	}

	private void onFinishQueueDamagingEvent(CellPositionDamagingController _cellPosDmgController) {
		// Unsubscribes through the field, not the argument, then completes the action once.
		cellPosDmgController.FinishQueueDamagingEventHandler -= onFinishQueueDamagingEvent;

		cellPosDmgController = null;

		onActionComplete();
	}
}
