/*
 * Adds an int Period, stored under "period", to the damage-on-near-burst block model.
 * LabelGeneratorBlock copies the value and makes a label on every Period-th qualifying step, and
 * makes none when it is 0.
 */
using Assets.modules.utils.Json;

namespace Assets.scripts.inGame
{
    [System.Serializable]
    public class LabelGeneratorBlockModel : DamageOnNearBurstBlockModel
    {
        public const string PERIOD_FIELD_NAME = "period";

        public LabelGeneratorBlockModel()
        {
        }

        [ModelField(PERIOD_FIELD_NAME)]
        public int Period { get; set; }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            var other = obj as LabelGeneratorBlockModel;

            if (other == null)
            {
                return false;
            }

            // Reached only after the base fields and the type match.
            return Period == other.Period;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^
                Period;
        }


        public override void FromJson(JSONClass json)
        {
            base.FromJson(json);

            // Read as an int after the base has read its own fields.
            Period = json[PERIOD_FIELD_NAME].AsInt;
        }

        public override JSONClass ToJson(bool saveClassType = false)
        {
            var jsonData = base.ToJson(saveClassType);

            jsonData[PERIOD_FIELD_NAME].AsInt = Period;

            return jsonData;
        }
    }
}
