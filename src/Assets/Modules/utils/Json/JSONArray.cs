/*
 * The items are kept in a list, in the order they were added. Index access, Add and both Remove
 * overloads work on that list, and WriteTo writes the items comma-separated in list order with no
 * whitespace. Childs and the enumerator walk a snapshot, so the array may be changed while it is
 * being walked.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Assets.modules.utils.Json
{
    /// <summary>
    /// A JSON array. Writing at an index outside the array (array[-1] = x) appends; reading
    /// outside it gives a missing node that appends itself when written. Enumerating gives the
    /// items.
    /// </summary>
    public class JSONArray : JSONNode, IEnumerable
    {
        private readonly List<JSONNode> list = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            get
            {
                // A read at a negative or too-large index, such as index 5 of a three-item array,
                // gives a new JSONLazyCreator instead of throwing.
                if (index < 0 || index >= list.Count)
                    return new JSONLazyCreator(this, null);
                return list[index];
            }
            set
            {
                // For a three-item array, array[10] = x puts x at index 3.
                if (index < 0 || index >= list.Count)
                    Add(value);
                else
                    list[index] = Stored(value);
            }
        }

        /// <summary>
        /// Arrays have no keys: a read is missing and a write appends.
        /// </summary>
        public override JSONNode this[string key]
        {
            get { return new JSONLazyCreator(this, null); }
            set { Add(value); }
        }

        public override int Count
        {
            get { return list.Count; }
        }

        public override IEnumerable<JSONNode> Childs
        {
            get
            {
                // Walking a ToArray copy keeps the enumeration valid if items are added or removed
                // during it.
                foreach (JSONNode node in list.ToArray())
                    yield return node;
            }
        }

        public override void Add(string key, JSONNode item)
        {
            // The key is ignored, and the item always goes on the end.
            list.Add(Stored(item));
        }

        public override JSONNode Remove(int index)
        {
            // An index out of range returns null instead of throwing.
            if (index < 0 || index >= list.Count)
                return null;
            JSONNode node = list[index];
            list.RemoveAt(index);
            return node;
        }

        public override void include(JSONNode node)
        {
            Add(node);
        }

        public JSONNode Remove(JSONNode node)
        {
            // Removes the first item that List.Remove finds equal to node, or returns null when
            // there is none.
            return list.Remove(node) ? node : null;
        }

        public IEnumerator GetEnumerator()
        {
            return Childs.GetEnumerator();
        }

        internal override void WriteTo(StringBuilder builder)
        {
            builder.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                    builder.Append(',');
                list[i].WriteTo(builder);
            }
            builder.Append(']');
        }
    }
}
