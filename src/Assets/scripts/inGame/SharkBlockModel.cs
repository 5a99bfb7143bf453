/*
 * Holds a shark block's four integer settings on top of the near-burst damage model, and reads,
 * writes and compares them. FromJson, ToJson, Equals and GetHashCode each call the base first, so
 * the base fields are handled before these four. Each setting is stored under the JSON key in the
 * matching constant, which is also given to its ModelField attribute.
 */
using Assets.modules.utils.Json;
using UnityEngine;
using Assets.scripts.inGame.gridElement.cells;

namespace Assets.scripts.inGame
{
	[System.Serializable]
	public class SharkBlockModel : DamageOnNearBurstBlockModel
	{
		public const string PERIOD_FIELD_NAME = "period";
		public const string STUNDURATION_FIELD_NAME = "stunDuration";
		public const string DELTASTEP_FIELD_NAME = "deltaStep";
		public const string STARTSTEPADDINGCOUNTERVALUE_FIELD_NAME = "startStepAddingCounterValue";

		[ModelField(PERIOD_FIELD_NAME)]
		public int Period { get; set; }
		[ModelField(STUNDURATION_FIELD_NAME)]
		public int StunDuration { get; set; }
		[ModelField(DELTASTEP_FIELD_NAME)]
		public int DeltaStep { get; set; }
		[ModelField(STARTSTEPADDINGCOUNTERVALUE_FIELD_NAME)]
		public int StartStepAddingCounterValue { get; set; }
		
		public override bool Equals(object obj)
		{
			// Equality needs the base fields to match as well. A failed base check returns before
			// the cast.
			if (!base.Equals(obj))
				return false;

			var typedModel = obj as SharkBlockModel;
			
			if (typedModel == null)
				return false;
			
			return StunDuration == typedModel.StunDuration
				   && Period == typedModel.Period
				   && DeltaStep == typedModel.DeltaStep
				   && StartStepAddingCounterValue == typedModel.StartStepAddingCounterValue;
		}

		public override int GetHashCode()
		{
			// The hash XORs the fields, so swapped values give the same hash. For example, Period
			// 2 with DeltaStep 3 and Period 3 with DeltaStep 2 both add 2^3. This only causes a
			// collision; Equals still tells the two apart.
			return base.GetHashCode() ^ Period ^ DeltaStep ^ StartStepAddingCounterValue ^ StunDuration;
		}

		public override void FromJson(JSONClass json)
		{
			base.FromJson(json);
			Period = json[PERIOD_FIELD_NAME].AsInt;
			StunDuration = json[STUNDURATION_FIELD_NAME].AsInt;
			DeltaStep = json[DELTASTEP_FIELD_NAME].AsInt;
			StartStepAddingCounterValue = json[STARTSTEPADDINGCOUNTERVALUE_FIELD_NAME].AsInt;
		}

		public override JSONClass ToJson(bool saveClassType=false)
		{
			// The base writes its own fields into res first, and these four keys are added to the
			// same object.
			var res = base.ToJson(saveClassType);
			res[PERIOD_FIELD_NAME].AsInt = Period;
			res[STUNDURATION_FIELD_NAME].AsInt = StunDuration;
			res[DELTASTEP_FIELD_NAME].AsInt = DeltaStep;
			res[STARTSTEPADDINGCOUNTERVALUE_FIELD_NAME].AsInt = StartStepAddingCounterValue;
			return res;
		}
	}
};
