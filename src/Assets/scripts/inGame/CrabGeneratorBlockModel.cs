/*
 * Block model adding a period, a target block id and a starting counter value to the base. Each is
 * stored as an int under its own JSON key, and all three take part in equality and hashing.
 */
using Assets.modules.utils.Json;

namespace Assets.scripts.inGame
{
    [System.Serializable]
    public class CrabGeneratorBlockModel : BlockModel
    {
        public const string PERIOD_FIELD_NAME = "period";
        public const string CRABBLOCK_FIELD_NAME = "crabBlock";
        /// <summary>
        /// This key text, suffix included, is used unchanged for both reading and writing, so
        /// stored data must use exactly this key.
        /// </summary>
        public const string STARTGENERATIONCOUNTERVALUE_FIELD_NAME = "startGenerationCounterValue:int";

        public CrabGeneratorBlockModel()
        {

        }

        [ModelField(PERIOD_FIELD_NAME)]
        public int Period { get; set; }

        /// <summary>
        /// Stored under the "crabBlock" key, not under a key named after the property.
        /// </summary>
        [ModelField(CRABBLOCK_FIELD_NAME)]
        public int TargetBlock { get; set; }

        [ModelField(STARTGENERATIONCOUNTERVALUE_FIELD_NAME)]
        public int StartGenerationCounterValue { get; set; }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            var other = obj as CrabGeneratorBlockModel;

            if (other == null)
            {
                return false;
            }

            // All three values must match after the base check passes.
            return TargetBlock == other.TargetBlock && Period == other.Period && StartGenerationCounterValue == other.StartGenerationCounterValue;
        }

        public override int GetHashCode()
        {
            // Values combine by XOR, so equal values cancel. Period 3 with TargetBlock 3 adds the
            // same as Period 0 with TargetBlock 0.
            return base.GetHashCode() ^
                Period ^
                TargetBlock ^
                StartGenerationCounterValue;
        }

        public override void FromJson(JSONClass json)
        {
            base.FromJson(json);

            Period = json[PERIOD_FIELD_NAME].AsInt;
            TargetBlock = json[CRABBLOCK_FIELD_NAME].AsInt;
            // Read after the base fields in the same order as they are written below.
            StartGenerationCounterValue = json[STARTGENERATIONCOUNTERVALUE_FIELD_NAME].AsInt;
        }

        public override JSONClass ToJson(bool saveClassType = false)
        {
            var jsonData = base.ToJson(saveClassType);

            jsonData[PERIOD_FIELD_NAME].AsInt = Period;
            jsonData[CRABBLOCK_FIELD_NAME].AsInt = TargetBlock;
            jsonData[STARTGENERATIONCOUNTERVALUE_FIELD_NAME].AsInt = StartGenerationCounterValue;

            return jsonData;
        }
    }
}
