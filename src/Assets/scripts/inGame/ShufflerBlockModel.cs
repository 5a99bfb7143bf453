/*
 * Block model with three ints (period, starting counter value and direction), each stored under
 * its own JSON key. All three take part in equality and hashing.
 */
using Assets.modules.utils.Json;
using UnityEngine;

namespace Assets.scripts.inGame
{
    [System.Serializable]
    public class ShufflerBlockModel : BlockModel
    {
        public const string PERIOD_FIELD_NAME = "period";
        public const string STARTSHUFFLECOUNTERVALUE_FIELD_NAME = "startShuffleCounterValue";
        public const string DIRECTION_FIELD_NAME = "direction";

        public ShufflerBlockModel()
        {
        }

        [ModelField(PERIOD_FIELD_NAME)]
        public int Period { get; set; }

        [ModelField(STARTSHUFFLECOUNTERVALUE_FIELD_NAME)]
        public int StartShuffleCounterValue { get; set; }

        [ModelField(DIRECTION_FIELD_NAME)]
        public int Direction { get; set; }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            var other = obj as ShufflerBlockModel;

            if (other == null)
            {
                return false;
            }

            // All three ints must match after the base comparison succeeds.
            return Period == other.Period && StartShuffleCounterValue == other.StartShuffleCounterValue && Direction == other.Direction;
        }

        public override int GetHashCode()
        {
            // Values combine by XOR, so equal values cancel. Period 2 and Direction 2 together add
            // nothing to the base hash.
            return base.GetHashCode() ^
                Period ^
                StartShuffleCounterValue ^
                Direction;
        }

        public override JSONClass ToJson(bool saveClassType = false)
        {
            var jsonData = base.ToJson(saveClassType);

            // The write order differs from the property order, but each value has its own key, so
            // FromJson reads them back correctly.
            jsonData[PERIOD_FIELD_NAME].AsInt = Period;
            jsonData[DIRECTION_FIELD_NAME].AsInt = Direction;
            jsonData[STARTSHUFFLECOUNTERVALUE_FIELD_NAME].AsInt = StartShuffleCounterValue;

            return jsonData;
        }

        public override void FromJson(JSONClass json)
        {
            base.FromJson(json);

            // Each value is read as an int after the base fields.
            Period = json[PERIOD_FIELD_NAME].AsInt;
            Direction = json[DIRECTION_FIELD_NAME].AsInt;
            StartShuffleCounterValue = json[STARTSHUFFLECOUNTERVALUE_FIELD_NAME].AsInt;
        }
    }
}
