/*
 * Block model that adds an ordered list of integer ids, stored under the "udModifications" key, to
 * the base block model fields. Equality, hashing, cloning and the JSON round trip each handle the
 * base fields first and then this list. The block behaviour that receives this model resolves each
 * id into a UDModification.
 */
using Assets.modules.utils;
using Assets.modules.utils.Json;
using Assets.Scripts.Utils;
using Assets.scripts.inGame.grid;
using Assets.Scripts.Utils.MVVMUtils;
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame.blockChain;

namespace Assets.scripts.inGame
{
    [Serializable]
    public class UdModificationApplyBlockModel : BlockModel
    {
        /// <summary>
        /// One constant names the field in both the ModelField attribute and the JSON read and
        /// write, so all three stay in step.
        /// </summary>
        public const string UDMODIFICATIONS_FIELD_NAME = "udModifications";

        [ModelField(UDMODIFICATIONS_FIELD_NAME)]
        public List<int> UdModifications { get; set; }

        public UdModificationApplyBlockModel()
        {
            // Starting with an empty list lets Equals, GetHashCode, Clone and ToJson run on a
            // freshly built model without a null list.
            UdModifications = new List<int>();
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            UdModificationApplyBlockModel model = obj as UdModificationApplyBlockModel;
            if (model == null)
            {
                return false;
            }

            // Reached only when the base fields match and obj is this type; the id lists must then
            // also compare equal.
            return CollectionUtils.IsEquals(this.UdModifications, model.UdModifications);
        }

        public override int GetHashCode()
        {
            // XOR-ing the base hash with a hash of the list elements keeps two equal models, whose
            // lists compare equal by content, on the same hash.
            return base.GetHashCode() ^
                   UdModifications.GetElementsHashCode();
        }

        public override object Clone()
        {
            UdModificationApplyBlockModel clone = (UdModificationApplyBlockModel)base.Clone();
            // The clone gets its own list, so adding or removing ids on either model leaves the
            // other unchanged.
            clone.UdModifications = new List<int>(this.UdModifications);

            return clone;
        }

        public override void FromJson(Assets.modules.utils.Json.JSONClass json)
        {
            base.FromJson(json);
            // A new list replaces the old one before filling, so ids already on the model are
            // dropped rather than appended to.
            UdModifications = new List<int>();
            UdModifications.FromJson(json[UDMODIFICATIONS_FIELD_NAME].AsArray);
        }

        public override Assets.modules.utils.Json.JSONClass ToJson(bool saveClassType = false)
        {
            JSONClass json = base.ToJson(saveClassType);

            json[UDMODIFICATIONS_FIELD_NAME] = UdModifications.ToJson();

            return json;
        }
    }
}
