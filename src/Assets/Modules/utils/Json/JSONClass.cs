using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Assets.modules.utils.Json
{
    /// <summary>
    /// A JSON object. Keys keep the order they were added in, which is the order they are
    /// written and enumerated. Enumerating gives KeyValuePair&lt;string, JSONNode&gt; items.
    /// </summary>
    public class JSONClass : JSONNode, IEnumerable
    {
        private readonly Dictionary<string, JSONNode> items = new Dictionary<string, JSONNode>();
        private readonly List<string> keys = new List<string>();

        public override JSONNode this[string key]
        {
            get
            {
                JSONNode node;
                if (key != null && items.TryGetValue(key, out node))
                    return node;
                return new JSONLazyCreator(this, key);
            }
            set { Add(key, value); }
        }

        /// <summary>
        /// The value at that position in key order; outside the range reads as missing and a
        /// write is ignored.
        /// </summary>
        public override JSONNode this[int index]
        {
            get
            {
                if (index < 0 || index >= keys.Count)
                    return new JSONLazyCreator(this, null);
                return items[keys[index]];
            }
            set
            {
                if (index < 0 || index >= keys.Count)
                    return;
                items[keys[index]] = Stored(value);
            }
        }

        public override int Count
        {
            get { return keys.Count; }
        }

        public override IEnumerable<JSONNode> Childs
        {
            get
            {
                foreach (string key in keys.ToArray())
                    yield return items[key];
            }
        }

        /// <summary>
        /// Replaces the value of an existing key in place; a null node is stored as JSON null.
        /// </summary>
        public override void Add(string key, JSONNode item)
        {
            if (string.IsNullOrEmpty(key))
                key = Guid.NewGuid().ToString();
            item = Stored(item);
            if (!items.ContainsKey(key))
                keys.Add(key);
            items[key] = item;
        }

        public override JSONNode Remove(string key)
        {
            JSONNode node;
            if (key == null || !items.TryGetValue(key, out node))
                return null;
            items.Remove(key);
            keys.Remove(key);
            return node;
        }

        public override JSONNode Remove(int index)
        {
            if (index < 0 || index >= keys.Count)
                return null;
            return Remove(keys[index]);
        }

        public override bool ContainsKey(string key)
        {
            return key != null && items.ContainsKey(key);
        }

        public override void include(JSONNode node)
        {
            JSONClass other = node as JSONClass;
            if (other == null)
                return;
            foreach (string key in other.getKeys())
                this[key] = other[key];
        }

        /// <summary>
        /// A copy of the keys in order, so the object may be changed while they are walked.
        /// </summary>
        public List<string> getKeys()
        {
            return new List<string>(keys);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (string key in keys.ToArray())
                yield return new KeyValuePair<string, JSONNode>(key, items[key]);
        }

        internal override void WriteTo(StringBuilder builder)
        {
            builder.Append('{');
            for (int i = 0; i < keys.Count; i++)
            {
                if (i > 0)
                    builder.Append(',');
                WriteString(builder, keys[i]);
                builder.Append(':');
                items[keys[i]].WriteTo(builder);
            }
            builder.Append('}');
        }
    }
}
