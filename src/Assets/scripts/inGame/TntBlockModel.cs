/*
 * Adds a step count to the base block model and carries it through JSON, equality and hashing.
 * Each override calls the base first, then handles StepCount under the "stepCount" key.
 */
using Assets.modules.utils.Json;
using UnityEngine;

namespace Assets.scripts.inGame
{
	[System.Serializable]
	public class TntBlockModel : BlockModel 
    {
        public const string STEPCOUNT_FIELD_NAME= "stepCount";

        [ModelField(STEPCOUNT_FIELD_NAME)]
        public int StepCount { get; set; }

        public override bool Equals(object obj)
        {

            if (!base.Equals(obj))
                return false;

            // The cast still runs after the base check, so an object of another type returns false
            // here.
            var typedModel = obj as TntBlockModel;
            
            if (typedModel == null)
                return false;
            
            return StepCount == typedModel.StepCount;
        }
        public override int GetHashCode()
        {
            // XOR with StepCount keeps the hash consistent with Equals, because equal models have
            // the same base hash and the same StepCount.
            return base.GetHashCode() ^ StepCount;
        }

        public override void FromJson(JSONClass json)
        {
            base.FromJson(json);
            StepCount = json[STEPCOUNT_FIELD_NAME].AsInt;
        }

        public override JSONClass ToJson(bool saveClassType=false)
        {
            var res = base.ToJson(saveClassType);
            res[STEPCOUNT_FIELD_NAME].AsInt = StepCount;
            return res;
        }
    }
}
