/*
 * Holds a block model's shuffle period and its list of allowed block ids. It provides value
 * equality, a deep copy of the list, and JSON load and save under the two field-name constants.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.modules.utils.Json;
using Assets.Scripts.Utils.MVVMUtils;
using JetBrains.Annotations;

namespace Assets.scripts.inGame
{
    /// <summary>
    /// Блок, который заменяет блоки в неактивной союзке на выбраные из списка availableBlocks(может не замениться на тот же блок)
    /// </summary>
    [Serializable]
    public class ColorShuffleBlockModel : BlockModel
    {
        /// <summary>
        /// These JSON keys are also used by the ModelField attributes.
        /// </summary>
        public const string COLORSHUFFLEPERIOD_FIELD_NAME = "colorShufflePeriod";
        public const string AVAILABLEBLOCKS_FIELD_NAME = "availableBlocks";

        [ModelField(COLORSHUFFLEPERIOD_FIELD_NAME)]
        public int ColorShufflePeriod { get; set; }

        [ModelField(AVAILABLEBLOCKS_FIELD_NAME)]
        public List<int> AvailableBlocks { get; set; }


        /// <summary>
        /// Starts with an empty list, so FromJson, Equals and Clone always have a list to work on.
        /// </summary>
        public ColorShuffleBlockModel()
        {
            AvailableBlocks = new List<int>();
        }

        public override bool Equals(object obj)
        {
            // Two models are equal when the base fields match, the periods match and the id lists
            // hold the same distinct ids. Order and duplicates are ignored, so [1, 2, 2] equals
            // [2, 1].
            if (!base.Equals(obj)) return false;

            var otherModel = obj as ColorShuffleBlockModel;

            if (otherModel == null) return false;

            var availableBlocksSet = new HashSet<int>(AvailableBlocks);

            if (!availableBlocksSet.SetEquals(otherModel.AvailableBlocks)) return false;

            return (ColorShufflePeriod == otherModel.ColorShufflePeriod);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ AvailableBlocks.GetElementsHashCode() ^ ColorShufflePeriod;
        }

        public override object Clone()
        {
            var clone = (ColorShuffleBlockModel)base.Clone();

            // The clone gets its own list, so changing one model's ids leaves the other's
            // unchanged.
            clone.AvailableBlocks = new List<int>(AvailableBlocks);
            return clone;
        }

        #region ISaveLoadable

        public override void FromJson(JSONClass json)
        {
            base.FromJson(json);
            ColorShufflePeriod = json[COLORSHUFFLEPERIOD_FIELD_NAME].AsInt;

            var availableBlocksJson = json[AVAILABLEBLOCKS_FIELD_NAME].AsArray;
            // Ids are appended to the existing list without clearing it first.
            for (int i = 0; i < availableBlocksJson.Count; i++)
            {
                AvailableBlocks.Add(availableBlocksJson[i].AsInt);
            }
        }

        public override JSONClass ToJson(bool saveClassType = false)
        {
            JSONClass json = base.ToJson(saveClassType);
            json[COLORSHUFFLEPERIOD_FIELD_NAME].AsInt = ColorShufflePeriod;

            var availableBlocksJson = new JSONArray();
            for (int i = 0; i < AvailableBlocks.Count; i++)
            {
                // Ids are written as strings and read back with AsInt in FromJson.
                availableBlocksJson.Add(AvailableBlocks[i].ToString());
            }

            json[AVAILABLEBLOCKS_FIELD_NAME] = availableBlocksJson;

            return json;
        }
        #endregion
    }
}
