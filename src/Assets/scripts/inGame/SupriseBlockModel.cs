/*
 * Describes a surprise block with three arrays: the chances of how many blocks to spawn, the model
 * ids that can be spawned, and the chance of each id. SurpriseBlock copies these arrays in
 * setBlockModel and samples them when the block is destroyed. countProbabilities[i] is the chance
 * of spawning i + 1 blocks. spawnProbabilities[j] is the chance of picking spawningBlocks[j]. Only
 * these three arrays go through JSON and equality; the lists marked NonSerialized do not.
 */
using System.Collections.Generic;
using System.Globalization;
using Assets.modules.utils;
using Assets.modules.utils.Json;
using UnityEngine;
using Assets.scripts.inGame.gridElement.cells;
using Assets.scripts.inGame.gridElement.blocks.behaviour;
using Debug = UnityEngine.Debug;

namespace Assets.scripts.inGame
{
    public class SupriseBlockModel : DamageOnNearBurstBlockModel
    {
        public const string COUNT_PROBABILITIES_FIELD_KEY = "countProbabilities";
        public const string SPAWNING_BLOCKS_FIELD_KEY = "spawningBlocks";
        public const string SPAWN_PROBABILITIES_FIELD_KEY = "spawnProbabilities";

        [ModelField(COUNT_PROBABILITIES_FIELD_KEY)]
        public float[] countProbabilities;
        [ModelField(SPAWNING_BLOCKS_FIELD_KEY)]
        public int[] spawningBlocks;
        [ModelField(SPAWN_PROBABILITIES_FIELD_KEY)]
        public float[] spawnProbabilities;

        /// <summary>
        /// These three view and probability lists are not written by ToJson, read by FromJson or
        /// compared in Equals.
        /// </summary>
        [System.NonSerialized] public List<string> views = new List<string>() {"fireworkBlockView", "bigBombBlockView", "bigTntBombBlockView", "tntBombBlockView"};
        [System.NonSerialized] public List<float> viewProbs = new List<float>() {0.25f, 0.25f, 0.25f, 0.25f};
        [System.NonSerialized] public List<float> countProbs = new List<float>() {0.33333334f, 0.33333334f, 0.33333334f};

        /// <summary>
        /// SurpriseBlock checks a spawned model's view against this set. A model whose view is in
        /// the set may be placed into an empty cell or over a basic colored block.
        /// </summary>
        public static HashSet<string> BONUS_HASH = new HashSet<string>(){"fireworkBlockView", "bigBombBlockView", "bigTntBombBlockView", "tntBombBlockView"};
        /// <summary>
        /// Every instance reports the same fixed near-burst damage type, whatever the model data.
        /// </summary>
        public override int nearBurstDamageType
        {
            get
            {
                return 17;
            }
        }

        /// <summary>
        /// Only the base hash is used. This stays consistent with Equals, because two models are
        /// equal only if their base parts are equal too.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool softComparison = false;

        public override bool Equals(object obj)
        {
            // The base result is kept and returned only after all three arrays match. So both the
            // base fields and the arrays must agree.
            var res = base.Equals(obj);


            SupriseBlockModel typedModel = obj as SupriseBlockModel;
            if (typedModel == null)
                return false;

            // Each array is compared by length first and then element by element. The float arrays
            // use exact equality, so values that differ in the last bit count as different.
            if (spawningBlocks.Length != typedModel.spawningBlocks.Length)
                return false;

            for (int i = 0; i < spawningBlocks.Length; i++)
            {
                if (spawningBlocks[i] != typedModel.spawningBlocks[i])
                    return false;
            }

            if (spawnProbabilities.Length != typedModel.spawnProbabilities.Length)
                return false;

            for (int i = 0; i < spawnProbabilities.Length; i++)
            {
                if (spawnProbabilities[i] != typedModel.spawnProbabilities[i])
                    return false;
            }

            if (countProbabilities.Length != typedModel.countProbabilities.Length)
                return false;

            for (int i = 0; i < countProbabilities.Length; i++)
            {
                if (countProbabilities[i] != typedModel.countProbabilities[i])
                    return false;
            }

            return res;
        }

        public override void FromJson(JSONClass json)
        {
            base.FromJson(json);

            // Each array is rebuilt at the length of its JSON array, which replaces any earlier
            // contents. For example, a two-item countProbabilities list in JSON gives a two-item
            // array.
            JSONArray arr = json[COUNT_PROBABILITIES_FIELD_KEY].AsArray;
            countProbabilities = new float[arr.Count];

            for (int i = 0; i < arr.Count; i++)
            {
                countProbabilities[i] = arr[i].AsFloat;
            }

            arr = json[SPAWNING_BLOCKS_FIELD_KEY].AsArray;
            spawningBlocks = new int[arr.Count];

            for (int i = 0; i < arr.Count; i++)
            {
                spawningBlocks[i] = arr[i].AsInt;
            }

            arr = json[SPAWN_PROBABILITIES_FIELD_KEY].AsArray;
            spawnProbabilities = new float[arr.Count];

            for (int i = 0; i < arr.Count; i++)
            {
                spawnProbabilities[i] = arr[i].AsFloat;
            }
        }

        /// <summary>
        /// Values are written as strings, so the read-back relies on AsFloat and AsInt parsing
        /// them; floats are written in invariant culture with round-trip precision.
        /// </summary>
        public override JSONClass ToJson(bool saveClassType = false)
        {
            var res = base.ToJson(saveClassType);
            var arr = new JSONArray();

            for (int i = 0; i < countProbabilities.Length; i++)
            {
                arr.Add(countProbabilities[i].ToString("R", CultureInfo.InvariantCulture));
            }
            // Assigning a new JSONArray under the key replaces whatever value that key held in
            // res.
            res[COUNT_PROBABILITIES_FIELD_KEY] = arr;

            arr = new JSONArray();

            for (int i = 0; i < spawningBlocks.Length; i++)
            {
                arr.Add(spawningBlocks[i].ToString());
            }
            res[SPAWNING_BLOCKS_FIELD_KEY] = arr;

            arr = new JSONArray();

            for (int i = 0; i < spawnProbabilities.Length; i++)
            {
                arr.Add(spawnProbabilities[i].ToString("R", CultureInfo.InvariantCulture));
            }
            res[SPAWN_PROBABILITIES_FIELD_KEY] = arr;

            return res;
        }
    }
};
