/*
 * Holds a fixed spawn cell as a column and row pair. It can be read from a two-element JSON array
 * or built directly from two integers.
 */
using Assets.modules.utils.Json;
using Assets.scripts.inGame;
using System;
using UnityEngine;

namespace Assets.scripts.inGame {
    [Serializable]
    public class SpawnCellPositionModel : CellPositionModel {

        public int columm;
        public int row;

        /// <summary>
        /// Element 0 is the column and element 1 is the row.
        /// </summary>
        public SpawnCellPositionModel(Assets.modules.utils.Json.JSONNode jSONNode):base() { 
            this.columm = jSONNode[0].AsInt;
            this.row = jSONNode[1].AsInt;
        }

        public SpawnCellPositionModel(int c, int r) : base() {
            this.columm = c;
            this.row = r;
        }

        /// <summary>
        /// Parses both elements as strings with Int32.Parse, so text that is not an integer throws
        /// a FormatException.
        /// </summary>
        public override void FromJson(JSONClass json) {
            this.columm = Int32.Parse((string)json[0]);
            this.row = Int32.Parse((string)json[1]);
        }

        /// <summary>
        /// Example: column 3, row 5 gives "[3,5]".
        /// </summary>
        public override string ToString() {
            return $"[{this.columm},{this.row}]";
        }
    }
}
