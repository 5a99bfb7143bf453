using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

/// <summary>
/// The moves resource of a level: it starts at the level's step count and each move of the player
/// on the grid spends one; boosts spend none. It runs out at 0.
/// </summary>
public class InGameResourceStep : InGameResource {

	/// <summary>
	/// Where flying effects that add moves land.
	/// </summary>
	public Transform flyTarget;

	/// <summary>
	/// Shows the moves left.
	/// </summary>
	[SerializeField]
	public UILabel stepsLabel;

	private StepsInGameResourceModel stepsInGameResourceModel;

	/// <summary>
	/// Moves left over moves given, e.g. 5 of 20 gives 0.25.
	/// </summary>
	public override float ResourceProgress {
		get { return stepsInGameResourceModel.StepCount > 0 ? (float)Amount / stepsInGameResourceModel.StepCount : 0f; }
	}

	public override void setInGameResorceModel(InGameResourceModel inGameResorceModel) {
		base.setInGameResorceModel(inGameResorceModel);
		stepsInGameResourceModel = (StepsInGameResourceModel)inGameResorceModel;
		_amount = stepsInGameResourceModel.StepCount;
		isEnded = _amount <= 0;
		UpdateStepsLabel();
	}

	public override void ModifyAmount(int dAmount) {
		base.ModifyAmount(dAmount);
		UpdateStepsLabel();
	}

	/// <summary>
	/// The moves left become the pre-win steps.
	/// </summary>
	public override int getWinStepCount() {
		return Amount;
	}

	/// <summary>
	/// Subscribes once the resource is shown, which the cycle controller does after setting the
	/// model.
	/// </summary>
	private void OnEnable() {
		if (inGameCycleController != null) {
			inGameCycleController.FinishStepEvent += OnFinishStepEvent;
		}
	}

	private void OnDisable() {
		if (inGameCycleController != null) {
			inGameCycleController.FinishStepEvent -= OnFinishStepEvent;
		}
	}

	private void OnFinishStepEvent(AbstractInGameCycleController.UserIntervention userInterventionType) {
		if (userInterventionType == AbstractInGameCycleController.UserIntervention.gridModification) {
			ModifyAmount(-1);
		}
	}

	private void UpdateStepsLabel() {
		if (stepsLabel != null) {
			stepsLabel.text = Amount.ToString();
		}
	}
}
