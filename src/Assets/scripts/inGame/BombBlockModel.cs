/*
 * Data model for a bomb block: it adds an integer blast radius to the base block model, and that
 * radius takes part in equality, hashing and the JSON round trip, each time after the base fields
 * are handled.
 */
using Assets.modules.utils.Json;

namespace Assets.scripts.inGame
{
    using System;

    [Serializable]
    public class BombBlockModel : BlockModel
    {
        public const string RADIUS_FIELD_NAME = "radius";

        #region  ModelFields
        [ModelField(RADIUS_FIELD_NAME)]
        public int Radius { get; set; }

        #endregion

        /// <summary>
        /// Equal only when the base comparison passes and obj is also a BombBlockModel with the
        /// same Radius.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(base.Equals(obj)))
            {
                return false;
            }
            var x = obj as BombBlockModel;
            if (x == null)
            {
                return false;
            }
            return this.Radius == x.Radius;
        }

        /// <summary>
        /// XOR with the base hash: a base hash of 12 and a Radius of 3 give 15.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ this.Radius;
        }

        public override JSONClass ToJson(bool saveClassType = false)
        {
            var json = base.ToJson(saveClassType);
            json[RADIUS_FIELD_NAME].AsInt = Radius;
            return json;
        }

        public override void FromJson(JSONClass json)
        {
            base.FromJson(json);
            this.Radius = json[RADIUS_FIELD_NAME].AsInt;
        }
    }
}
