/*
 * Block model for strip blocks. It adds a strip width and an orientation flag to the base model
 * and carries both through equality, hashing and JSON. FromJson and ToJson let the base handle its
 * own fields first, then read or write the two extra ones under the same key constants. A saved
 * model therefore reads back with the same width and orientation.
 */
namespace Assets.scripts.inGame
{
    using Assets.modules.utils.Json;
    using System;

    [Serializable]
    public class StripBlockModel : BlockModel
    {
        public const string STRIPWIDTH_FIELD_NAME = "stripWidth";
        public const string ISVERTICAL_FIELD_NAME = "isVertical";

        public StripBlockModel()
        {
        }

        [ModelField(STRIPWIDTH_FIELD_NAME)]
        public virtual int StripeWidth { get; set; }

        [ModelField(ISVERTICAL_FIELD_NAME)]
        public bool IsVertical { get; set; }

        /// <summary>
        /// Two strip models are equal only when the base comparison passes and both the orientation
        /// and the width also match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            StripBlockModel stripObj = obj as StripBlockModel;
            if (stripObj == null)
            {
                return false;
            }

            return this.IsVertical == stripObj.IsVertical && this.StripeWidth == stripObj.StripeWidth;
        }

        public override int GetHashCode()
        {
            // Mixes the extra fields into the base hash with XOR, so equal models still hash
            // equally; vertical with width 2 gives base ^ 1 ^ 2, that is base ^ 3.
            return base.GetHashCode() ^ Convert.ToInt32(this.IsVertical) ^ this.StripeWidth;
        }

        public override void FromJson(JSONClass json)
        {
            base.FromJson(json);

            this.StripeWidth = json[STRIPWIDTH_FIELD_NAME].AsInt;
            this.IsVertical = json[ISVERTICAL_FIELD_NAME].AsBool;
        }

        public override JSONClass ToJson(bool saveClassType = false)
        {
            JSONClass json = base.ToJson(saveClassType);

            json[STRIPWIDTH_FIELD_NAME].AsInt = this.StripeWidth;
            json[ISVERTICAL_FIELD_NAME].AsBool = this.IsVertical;

            return json;
        }
    }
}
