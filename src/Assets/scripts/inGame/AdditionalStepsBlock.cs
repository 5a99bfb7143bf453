/*
 * Defines a block model that carries a signed step delta, and the block that applies it. When the
 * block is destroyed non-silently, it adds StepsDelta to the first step resource held by the
 * scene's shuffle cycle controller. The model saves StepsDelta through ToJson and FromJson next to
 * the base fields and includes it in equality and hashing. setBlockModel has to run before
 * destruction, so that dStep holds the model's delta.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;
using Assets.modules.utils.Json;

namespace Assets.scripts.inGame {
[System.Serializable]
public class AdditionalStepsBlockModel : BlockModel {
    public const string STEPSDELTA_FIELD_NAME = "stepsDelta";

    [ModelField (STEPSDELTA_FIELD_NAME)]
    public int StepsDelta { get; set; }

    /// <summary>
    /// Two models are equal only if the base comparison passes, obj is an
    /// AdditionalStepsBlockModel, and the deltas match.
    /// </summary>
    public override bool Equals(object obj) {
        if (!base.Equals (obj)) {
            return false;
        }
        AdditionalStepsBlockModel additionalStepsBlockModel = obj as AdditionalStepsBlockModel;
        if (additionalStepsBlockModel == null) {
            return false;
        }
        return StepsDelta == additionalStepsBlockModel.StepsDelta;
    }

    public override int GetHashCode() {
        // Mixes the delta into the base hash with XOR; for example, base hash 12 with delta 3
        // gives 15.
        return base.GetHashCode () ^ StepsDelta;
    }

    public override JSONClass ToJson(bool saveClassType = false)
    {
        JSONClass returnValue = base.ToJson(saveClassType);
        returnValue[STEPSDELTA_FIELD_NAME].AsInt = StepsDelta;
        return returnValue;
    }

    public override void FromJson(JSONClass json)
    {
        base.FromJson(json);
        StepsDelta = json[STEPSDELTA_FIELD_NAME].AsInt;
    }
}

}

public class AdditionalStepsBlock : Block
{
	private int dStep;


	/// <summary>
	/// Typed as the abstract controller but fetched and cast as ShuffleInGameCycleController; the
	/// hard cast throws if the scene returns a component of another type.
	/// </summary>
	public Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController _inGameCycleController {
		get {
			return (Assets.scripts.inGame.InGameCycleController.ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(Assets.scripts.inGame.InGameCycleController.ShuffleInGameCycleController));
		}
	}

	public override void setBlockModel(Assets.scripts.inGame.BlockModel blockModel) {
		base.setBlockModel(blockModel);
		// Hard cast: a model of any other type throws here, after the base call has already stored
		// it.
		Assets.scripts.inGame.AdditionalStepsBlockModel additionalStepsBlockModel = (Assets.scripts.inGame.AdditionalStepsBlockModel)blockModel;
		dStep = additionalStepsBlockModel.StepsDelta;
	}

	protected override void onDestroy(bool isSilent = false) {
		base.onDestroy(isSilent);
        // Silent destruction skips the reward, so only destruction with isSilent false changes the
        // step count.
        if (!isSilent) {
            addSteps();
        }
	}

	private void addSteps()
	{
		InGameResourceStep inGameResourceStep = findInGameResourceStep();
		if (inGameResourceStep != null)
		{
			// The delta is passed unchanged, so a negative StepsDelta lowers the amount.
			inGameResourceStep.ModifyAmount(dStep);
		}
	}

	private InGameResourceStep findInGameResourceStep()
	{
		// Only the first InGameResourceStep in the list is used; any later ones are ignored.
		foreach (InGameResource currentInGameResource in _inGameCycleController.CurrentInGameResources)
		{
			InGameResourceStep inGameResourceStep = currentInGameResource as InGameResourceStep;
			if (inGameResourceStep != null)
			{
				return inGameResourceStep;
			}
		}
		// Reached when no resource is a step resource, including an empty list; addSteps then
		// changes nothing.
		Debug.LogWarning("can not find InGameResourceStep!");
		return null;
	}
}
