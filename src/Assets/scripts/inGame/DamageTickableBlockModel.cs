/*
 * Reads and writes a block model that carries two integer lists, columns and rows, on top of the
 * base block fields. FromJson rebuilds both lists from JSON arrays, and ToJson writes them back
 * under the same two keys.
 */
using Assets.modules.utils.Json;
using System;
using System.Collections.Generic;

namespace Assets.scripts.inGame
{
    [Serializable]
    public class DamageTickableBlockModel : BlockModel
    {
        public const string COLUMNS_FIELD_NAME = "columns";
        [ModelField(COLUMNS_FIELD_NAME)]
        public List<int> Columns { get; set; }
        public const string ROWS_FIELD_NAME = "rows";
        [ModelField(ROWS_FIELD_NAME)]
        public List<int> Rows { get; set; }
        public DamageTickableBlockModel()
        {
        }

        public override void FromJson(JSONClass json)
        {
            base.FromJson(json);
            // Both lists are replaced with new ones before filling, so anything they held before
            // is discarded. An empty array leaves an empty list.
            var jsonArr = json[COLUMNS_FIELD_NAME].AsArray;
            Columns = new List<int>();
            Rows = new List<int>();
            for (var i = 0; i < jsonArr.Count; i++)
            {
                Columns.Add(jsonArr[i].AsInt);
            }

            jsonArr = json[ROWS_FIELD_NAME].AsArray;
            for (var i = 0; i < jsonArr.Count; i++)
            {
                Rows.Add(jsonArr[i].AsInt);
            }
        }

        public override JSONClass ToJson(bool saveClassType = false)
        {
            var jsonClass = base.ToJson(saveClassType);
            var colsJsonArr = new JSONArray();
            // Columns and Rows must be non-null here; the parameterless constructor leaves them
            // unset until FromJson runs.
            for (var i = 0; i < Columns.Count; i++)
            {
                // Each value is stored as its decimal text, for example 3 becomes "3". FromJson
                // turns it back into a number with AsInt.
                colsJsonArr.Add(Columns[i].ToString());
            }

            jsonClass[COLUMNS_FIELD_NAME] = colsJsonArr;

            var rowsJsonArr = new JSONArray();
            for (var i = 0; i < Rows.Count; i++)
            {
                rowsJsonArr.Add(Rows[i].ToString());
            }

            jsonClass[ROWS_FIELD_NAME] = rowsJsonArr;

            return jsonClass;
        }
    }
}
