/*
 * Movable block model with one extra int, TargetCell, stored under "iceCell". IceGeneratorBlock
 * uses it as the id of the cell model to create.
 */
using Assets.modules.utils.Json;
using UnityEngine;
using UnityEngine.Assertions;

namespace Assets.scripts.inGame
{
    [System.Serializable]
    public class IceGeneratorBlockModel : MovableBlockModel
    {
        public const string ICECELL_FIELD_NAME = "iceCell";

        public IceGeneratorBlockModel()
        {
        }

        [ModelField(ICECELL_FIELD_NAME)]
		public int TargetCell { get; set; }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }
            var other = obj as IceGeneratorBlockModel;
            if (other == null)
            {
                return false;
            }
            // Two models are equal only if the base fields match and the target cell ids match.
            return TargetCell == other.TargetCell;
        }

        public override int GetHashCode() => 
            base.GetHashCode() ^ TargetCell;

        public override JSONClass ToJson(bool saveClassType = false)
        {
            var jsonData = base.ToJson(saveClassType);
            jsonData[ICECELL_FIELD_NAME].AsInt = TargetCell;
            return jsonData;
        }

        public override void FromJson(JSONClass json)
        {
            base.FromJson(json);

            // Read after the base fields so the base can process the same JSON first.
            TargetCell = json[ICECELL_FIELD_NAME].AsInt;
        }
    }
}
