/*
 * Movable block model adding one int, GeneratedBlock, stored under "generatedBlock" and included
 * in equality, hashing and JSON conversion.
 */
using Assets.modules.utils.Json;
using UnityEngine;
using UnityEngine.Assertions;

namespace Assets.scripts.inGame
{
    [System.Serializable]
    public class TornadoBlockModel : MovableBlockModel
    {
        public const string GENERATEDBLOCK_FIELD_NAME = "generatedBlock";

        public TornadoBlockModel()
        {
        }

        [ModelField(GENERATEDBLOCK_FIELD_NAME)]
        public int GeneratedBlock { get; set; }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }
            var other = obj as TornadoBlockModel;
            if (other == null)
            {
                return false;
            }
            // Equal only if the base fields and GeneratedBlock both match.
            return GeneratedBlock == other.GeneratedBlock;
        }

        public override int GetHashCode() =>
            base.GetHashCode() ^ GeneratedBlock;

        public override JSONClass ToJson(bool saveClassType = false) 
        {
            var jsonData = base.ToJson(saveClassType);
            // Written after the base fields, so this key overrides any value the base put under
            // the same name.
            jsonData[GENERATEDBLOCK_FIELD_NAME].AsInt = GeneratedBlock;
            return jsonData;
        }

        public override void FromJson(JSONClass json)
        {
            base.FromJson(json);

            // Read after the base fields.
            GeneratedBlock = json[GENERATEDBLOCK_FIELD_NAME].AsInt;
        }
    }
}
