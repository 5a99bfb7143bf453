/*
 * Serializable block model that adds a vertical and a horizontal strip width to the base model.
 * Both widths take part in equality, in the hash code and in the JSON that ToJson writes, under
 * the keys held in the two constants.
 */
using Assets.modules.utils.Json;
using System;

namespace Assets.scripts.inGame
{
    [Serializable]
    public class CrossBlockModel : BlockModel
    {

        public const string VSTRIPWIDTH_FIELD_NAME = "vStripWidth";
        public const string HSTRIPWIDTH_FIELD_NAME = "hStripWidth";

        [ModelFieldAttribute(VSTRIPWIDTH_FIELD_NAME)]
        public int VerticalStripWidth { get; set; }

        [ModelFieldAttribute(HSTRIPWIDTH_FIELD_NAME)]
        public int HorizontalStripWidth { get; set; }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj)) return false;

            CrossBlockModel item = obj as CrossBlockModel;
            if (item == null) return false;

            return VerticalStripWidth == item.VerticalStripWidth && HorizontalStripWidth == item.HorizontalStripWidth;
        }

        public override int GetHashCode()
        {
            // XOR keeps equal models at equal hashes; for example, base hash 8 with widths 3 and 5
            // gives 8 ^ 3 ^ 5 = 14.
            return base.GetHashCode() ^ HorizontalStripWidth ^ VerticalStripWidth;
        }

        public override void FromJson(JSONClass json)
        {
            base.FromJson(json);
        }

        public override JSONClass ToJson(bool saveClassType = false)
        {
            JSONClass result = base.ToJson(saveClassType);
            result[HSTRIPWIDTH_FIELD_NAME].AsInt = HorizontalStripWidth;
            result[VSTRIPWIDTH_FIELD_NAME].AsInt = VerticalStripWidth;
            return result;
        }
    }

}
