/*
 * Holds a grid cell's serialized state: it adds a lock bit to the fields it inherits, and gives
 * derived cell models helpers that turn id lists into JSON arrays and back. Equality defers to the
 * base comparison first, then checks lock bit, type and view.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils.Json;

namespace Assets.scripts.inGame
{
    [Serializable]
    public class CellModel : GridObjectModel
    {
        public CellModel()
        {
            // Type and View start as empty strings, so a fresh model never holds null for either.
            this.Type = this.View = string.Empty;
        }
        
        [ModelField("lockBit")]
        public int LockBit { get; set; }
        
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            // The base check runs first; an object that passes it but is not a CellModel still
            // returns false here.
            CellModel cell = obj as CellModel;
            if (cell == null)
            {
                return false;
            }

            return this.LockBit == cell.LockBit &&
                string.Equals(Type, cell.Type) && string.Equals(View, cell.View);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ this.LockBit ^ this.LifeCount;
        }

        protected virtual int GetHashCode(string value)
        {
            return this.Type == null ? string.Empty.GetHashCode() : this.Type.GetHashCode();
        }

        /// <summary>
        /// A list of ids as a JSON array, for the list fields of the cell models.
        /// </summary>
        protected static JSONArray ToJsonArray(List<int> ids)
        {
            JSONArray array = new JSONArray();
            foreach (int id in ids)
            {
                // Index -1 on this JSONArray is used to append, so each id goes in after the
                // previous one and the list order is kept.
                array[-1].AsInt = id;
            }
            return array;
        }

        /// <summary>
        /// A JSON array of ids as a list; a missing array reads as empty.
        /// </summary>
        protected static List<int> FromJsonArray(JSONNode json)
        {
            List<int> ids = new List<int>();
            for (int i = 0; i < json.Count; i++)
            {
                ids.Add(json[i].AsInt);
            }
            return ids;
        }
    }
}
