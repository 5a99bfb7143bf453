/*
 * Base for level goals. Subclasses report CurrentValue, RequiredValue and checkOnWin, and call
 * onComplete and OnProgressChanged to notify listeners. RegisterComponents fetches the scene's
 * grid and its UI and game cameras. It runs when a model is set, or at Start if no model was set
 * before.
 */
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using System;
using UnityEngine;

public abstract class WinCondition : MonoBehaviour {
	public Action<WinCondition> onCompleteEventHandler;

	public WinConditionModel winConditionModel { get; protected set; }
	protected Camera myCamera;
	protected Camera inGameCamera;
	protected InGameGrid grid;

	public event Action<WinCondition, int> ProgressChanged;
	public bool isComplete { get; protected set; }
	public abstract int CurrentValue { get; }
	public abstract int RequiredValue { get; }

	/// <summary>
	/// Defaults to 0; the game state snapshot reads this as the condition's current progress.
	/// </summary>
	public virtual float Progress => 0;

	public virtual void SetWinConditionModel(WinConditionModel winConditionModel) {
		this.winConditionModel = winConditionModel;
		RegisterComponents();
	}

	protected virtual void Start() {
		// Skipped when SetWinConditionModel already ran, since that call registered the
		// components.
		if (winConditionModel == null) {
			RegisterComponents();
		}
	}

	protected virtual void SetEqualLayer(Transform targetObject, Transform parentObject) {
		GameObjectUtils.MoveToLayer(targetObject, parentObject.gameObject.layer);
	}

	protected virtual void onComplete() {
		if (onCompleteEventHandler != null) {
			onCompleteEventHandler(this);
		}
	}

	public abstract bool checkOnWin();

	public virtual void OnGridAppeared(InGameLayerCompositionComponent gridContainer) {
		// Unsubscribes itself, so it runs once per subscription.
		gridContainer.ObjectAppeared -= OnGridAppeared;
	}

	public virtual void IncreaseTargetAmount(int delta) {}

	protected virtual void OnDestroy() {}

	/// <summary>
	/// Listeners receive the value held before the change, to compare with CurrentValue.
	/// </summary>
	protected void OnProgressChanged(int prevValue) {
		if (ProgressChanged != null) {
			ProgressChanged(this, prevValue);
		}
	}

	protected virtual void RegisterComponents() {
		grid = SceneComponentProvider.GetComponent(typeof(InGameGrid)) as InGameGrid;
		var cameraManager = SceneComponentProvider.GetComponent(typeof(InGameCameraManager)) as InGameCameraManager;
		// mainUICamera becomes myCamera and mainCamera becomes inGameCamera.
		myCamera = cameraManager.mainUICamera;
		inGameCamera = cameraManager.mainCamera;
	}
}
