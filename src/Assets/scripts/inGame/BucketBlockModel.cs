/*
 * Data model for a bucket block that adds a generation period, a drop count and a starting counter
 * value to the model it extends, and marks the block as damageable. Each of the three integers is
 * compared in Equals, folded into the hash, and written to or read from JSON under its own key
 * after the base fields.
 */
using Assets.modules.utils.Json;

namespace Assets.scripts.inGame
{
    using System;

    [Serializable]
    public class BucketBlockModel : DamageOnNearBurstBlockModel
    {        
        public const string PERIOD_FIELD_NAME = "period";
        public const string DROPCOUNT_FIELD_NAME = "dropCount";
        public const string STARTGENERATIONCOUNTERVALUE_FIELD_NAME = "startGenerationCounterValue";

        /// <summary>
        /// Always true, whatever the base class reports.
        /// </summary>
        public override bool IsDamagable
        {
            get
            {
                return true;
            }
        }

        [ModelField(PERIOD_FIELD_NAME)]
        public int Period { get; set; }
        [ModelField(DROPCOUNT_FIELD_NAME)]
        public int DropCount { get; set; }
        [ModelField(STARTGENERATIONCOUNTERVALUE_FIELD_NAME)]
        public int StartGenerationCounterValue { get; set; }

        /// <summary>
        /// The base comparison runs first, so a mismatch in inherited fields already rejects; then
        /// obj must be a BucketBlockModel with all three values equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(base.Equals(obj)))
            {
                return false;
            }
            var x = obj as BucketBlockModel;
            if (x == null)
            {
                return false;
            }
            return this.DropCount == x.DropCount
                && this.Period == x.Period
                && this.StartGenerationCounterValue == x.StartGenerationCounterValue;
        }

        /// <summary>
        /// Combines the base hash with all three fields by XOR: base 8, Period 2, DropCount 3 and
        /// start value 1 give 8^2^3^1 = 8.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Period ^ DropCount ^ StartGenerationCounterValue;
        }

        public override void FromJson(JSONClass json)
        {
            base.FromJson(json);
            Period = json[PERIOD_FIELD_NAME].AsInt;
            DropCount = json[DROPCOUNT_FIELD_NAME].AsInt;
            StartGenerationCounterValue = json[STARTGENERATIONCOUNTERVALUE_FIELD_NAME].AsInt;
        }

        public override JSONClass ToJson(bool saveClassType = false)
        {
            var json = base.ToJson(saveClassType);
            json[PERIOD_FIELD_NAME].AsInt = Period;
            json[DROPCOUNT_FIELD_NAME].AsInt = DropCount;
            json[STARTGENERATIONCOUNTERVALUE_FIELD_NAME].AsInt = StartGenerationCounterValue;
            return json;
        }
    }
}
