/*
 * Tracks an in-game resource count and signals when it runs out or is refilled. ModifyAmount
 * changes the amount: it clamps it at zero and adds spending to TotalSpent. It raises
 * OnResourceRestored on a rise from zero or below, or raises the ran-out event through
 * onInGameResourceHasRanOut. That event fires once until a positive amount clears isEnded.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using System;
using UnityEngine;

public class InGameResource : MonoBehaviour {
	public event EventHandler<InGameResourcesEventArgs> inGameResourceHasRanOutEventHandler;
	public Action<InGameResource> OnResourceRestored;
	public virtual bool isEnded { get; protected set; }
	public InGameResourceModel inGameResorceModel { get; private set; }
	[SerializeField]
	protected Animator preRunOutOfResourceAnimator;
	/// <summary>
	/// Starts at -1, so a first change of +5 leaves 4 and fires OnResourceRestored.
	/// </summary>
	protected int _amount = -1;
	protected AbstractInGameCycleController inGameCycleController;
	public virtual float ResourceProgress { get { return 1f; } }

	private int totalSpent;
	public int TotalSpent { get { return totalSpent; } }
	public int Amount { get { return _amount; } }
	
	public virtual void ModifyAmount(int dAmount) {
		
		if (preRunOutOfResourceAnimator != null) {
			// The animator receives the change, not the new amount.
			preRunOutOfResourceAnimator.SetInteger("resourceVal", dAmount);
		}

		if (dAmount < 0) {
			totalSpent += -dAmount;
		}

		// Example: amount 3 with change -5 leaves 0 and fires the ran-out event; a later -1 fires
		// nothing, since isEnded is already set.
		_amount = Mathf.Max(0, _amount + dAmount);

		if (_amount > 0) {
			// _amount - dAmount is the amount before this change, since the clamp cannot have
			// applied on this branch.
			if (_amount - dAmount <= 0 && OnResourceRestored != null) {
				OnResourceRestored(this);
			}
			isEnded = false;
		} else {
			onInGameResourceHasRanOut(new InGameResourcesEventArgs());
		}
	}

	public virtual int getWinStepCount() {
		return 0;
	}

	public class InGameResourcesEventArgs : EventArgs {
	}

	public virtual void setInGameResorceModel(InGameResourceModel inGameResorceModel) {
		this.inGameResorceModel = inGameResorceModel;
		this.inGameCycleController = SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)) as AbstractInGameCycleController;
	}

	protected virtual void Start() { }

	protected virtual void OnDestroy() { }

	public virtual void OnGridAppeared(InGameLayerCompositionComponent grid) {
		// Unsubscribes itself, so it runs once per subscription.
		grid.ObjectAppeared -= OnGridAppeared;
	}

	protected void onInGameResourceHasRanOut(InGameResourcesEventArgs args) {
		if (isEnded) {
			return;
		}

		isEnded = true;

		if (inGameResourceHasRanOutEventHandler != null) {
			inGameResourceHasRanOutEventHandler(this, args);
		}
	}
}
