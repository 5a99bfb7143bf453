/*
 * Holds one bear area: the bear's own column, row, width and height, plus two parallel lists,
 * AllowedCols and AllowedRows. Index i of both lists together names one allowed grid cell. An area
 * is built empty or from a JSON node and written back under the same keys. It is cloned with fresh
 * list copies and compared field by field. BearCellAllocator reads its width, height and the two
 * lists pairwise to find where the bear can fit.
 */
using System.Collections.Generic;
using Assets.modules.utils.Json;
using Assets.Scripts.Utils.MVVMUtils;

namespace Assets.scripts.inGame {
    public class BearCellAreaModel : BaseModel {
        public const string  BEAR_COL                        = "bearCol";
        public const string  BEAR_ROW                        = "bearRow";
        public const string  BEAR_WIDTH                      = "bearWidth";
        public const string  BEAR_HEIGHT                     = "bearHeight";
        public const string  ALLOWED_ROWS                    = "allowedRows";
        public const string  ALLOWED_COLS                    = "allowedCols";
        /// <summary>
        /// Key under which the in-game model JSON keeps its array of areas; this class itself only
        /// reads and writes the per-area keys above.
        /// </summary>
        public const string  INGAME_MODEL_JSON_KEY           = "bearAreas";

        public BearCellAreaModel() {
            // -1 marks the position and size as not yet set, and the lists start empty, so an area
            // made this way offers no cells.
            BearCol = -1;
            BearRow = -1;
            BearWidth = -1;
            BearHeight = -1;
            AllowedCols = new List<int>();
            AllowedRows = new List<int>();
        }

        public BearCellAreaModel(JSONNode json) {
            BearCol = json[BEAR_COL].AsInt;
            BearRow = json[BEAR_ROW].AsInt;
            BearWidth = json[BEAR_WIDTH].AsInt;
            BearHeight = json[BEAR_HEIGHT].AsInt;
            var allowedCols = json[ALLOWED_COLS];
            var allowedRows = json[ALLOWED_ROWS];
            AllowedRows = new List<int>();
            AllowedCols = new List<int>();
            // Both lists are filled one entry per index of the cols array, so the pair at index i
            // stays one cell.
            for (int i = 0; i < json[ALLOWED_COLS].Count; i++) {
                AllowedRows.Add(allowedRows[i].AsInt);
                AllowedCols.Add(allowedCols[i].AsInt);
            }
        }

        public int BearCol { get; set; }
        public int BearRow { get; set; }
        public int BearWidth { get; set; }
        public int BearHeight { get; set; }
        public List<int> AllowedRows { get; set; }
        public List<int> AllowedCols { get; set; }
        public JSONNode ToJson() {
            JSONClass jsonNode = new JSONClass();
            jsonNode[BEAR_COL].AsInt = BearCol;
            jsonNode[BEAR_ROW].AsInt = BearRow;

            jsonNode[BEAR_WIDTH].AsInt = BearWidth;
            jsonNode[BEAR_HEIGHT].AsInt = BearHeight;

            var cols = new JSONArray();
            var rows = new JSONArray();

            // The loop runs over AllowedRows.Count and reads AllowedCols at the same index, so it
            // relies on both lists having equal length; writing through index -1 is used to
            // append, so the JSON arrays keep the lists' order.
            for (int i = 0; i < AllowedRows.Count; i++) {
                // Cols are filled from AllowedCols and rows from AllowedRows, and each is stored
                // under its own key.
                cols[-1].AsInt = AllowedCols[i];
                rows[-1].AsInt = AllowedRows[i];
            }

            jsonNode[ALLOWED_ROWS] = rows;
            jsonNode[ALLOWED_COLS] = cols;

            return jsonNode;
        }

        #region implemented abstract members of BaseModel
        public override object Clone() {
            // The lists are copied rather than shared, so editing a clone's cells leaves the
            // original untouched.
            var result = (base.Clone() as BearCellAreaModel);
            result.BearCol = BearCol;
            result.BearRow = BearRow;
            result.BearWidth = BearWidth;
            result.BearHeight = BearHeight;
            result.AllowedCols = new List<int>(AllowedCols);
            result.AllowedRows = new List<int>(AllowedRows);
            return result;
        }
        #endregion


        public override bool Equals(object obj) {
            if (obj == null || !(obj is BearCellAreaModel)) {
                return false;
            }

            var brm = obj as BearCellAreaModel;
            if (BearRow != brm.BearRow ||
                BearCol != brm.BearCol ||
                BearWidth != brm.BearWidth ||
                BearHeight != brm.BearHeight) {
                return false;
            }

            // Once the scalar fields match, cells are compared pairwise in order, so the same
            // cells listed in a different order are not equal.
            if (AllowedCols.Count != brm.AllowedCols.Count) {
                return false;
            }

            for (int i = 0; i < AllowedCols.Count; i++) {
                if (AllowedCols[i] != brm.AllowedCols[i] || AllowedRows[i] != brm.AllowedRows[i]) {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode() {
            return base.GetHashCode()
                ^ BearCol.GetHashCode()
                ^ BearRow.GetHashCode()
                ^ BearWidth.GetHashCode()
                ^ BearHeight.GetHashCode()
                ^ AllowedRows.GetHashCode()
                ^ AllowedCols.GetHashCode();
        }
    }
}
