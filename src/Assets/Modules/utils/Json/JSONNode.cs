using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

namespace Assets.modules.utils.Json
{
    /// <summary>
    /// A node of a JSON document: an object (JSONClass), an array (JSONArray) or a single value
    /// (JSONData). Reading a key or index that is not there gives a missing node: it equals null,
    /// reads as "" / 0 / false, and writes itself into its parent as soon as something is assigned
    /// to it, so node["a"]["b"] = x and array[-1] = x build the document as they go.
    /// </summary>
    public partial class JSONNode
    {
        #region access

        public virtual JSONNode this[string key]
        {
            get { return new JSONLazyCreator(this, key); }
            set { }
        }

        public virtual JSONNode this[int index]
        {
            get { return new JSONLazyCreator(this, null); }
            set { }
        }

        /// <summary>
        /// The text of a value node; objects and arrays read as "".
        /// </summary>
        public virtual string Value
        {
            get { return ""; }
            set { Assign(new JSONData(value)); }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual IEnumerable<JSONNode> Childs
        {
            get { yield break; }
        }

        /// <summary>
        /// Objects store item under key (a null or empty key gets a fresh unique one); arrays
        /// append and ignore the key.
        /// </summary>
        public virtual void Add(string key, JSONNode item)
        {
        }

        public virtual void Add(JSONNode item)
        {
            Add(null, item);
        }

        public virtual JSONNode Remove(string key)
        {
            return null;
        }

        public virtual JSONNode Remove(int index)
        {
            return null;
        }

        public virtual bool ContainsKey(string key)
        {
            return false;
        }

        /// <summary>
        /// Puts node into this one: an array appends it, an object takes over each of its keys.
        /// </summary>
        public virtual void include(JSONNode node)
        {
        }

        /// <summary>
        /// The node at a dotted path of keys ("a.b.c"), or null when a step is missing.
        /// </summary>
        public JSONNode parseJsonPath(string path)
        {
            JSONNode node = this;
            foreach (string key in path.Split('.'))
            {
                node = node[key];
                if (node == null)
                    return null;
            }
            return node;
        }

        /// <summary>
        /// Replaces a value node's content; a missing node writes the value into its parent.
        /// Objects and arrays ignore it.
        /// </summary>
        protected virtual void Assign(JSONData data)
        {
        }

        /// <summary>
        /// Puts node in this one's place in its parent; only a missing node can do that.
        /// </summary>
        protected virtual void Replace(JSONNode node)
        {
        }

        /// <summary>
        /// What a container keeps for an assigned node: a null or still missing node is kept as
        /// JSON null.
        /// </summary>
        internal static JSONNode Stored(JSONNode node)
        {
            if (ReferenceEquals(node, null) || node.IsMissing)
                return new JSONData((string)null);
            return node;
        }

        /// <summary>
        /// True for the stand-in returned for a key or index that is not there.
        /// </summary>
        internal virtual bool IsMissing
        {
            get { return false; }
        }

        #endregion

        #region typed access

        public virtual JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        public virtual JSONClass AsObject
        {
            get { return this as JSONClass; }
        }

        public virtual int AsInt
        {
            get
            {
                string text = Value;
                int result;
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                    return result;
                double d;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return (int)d;
                return 0;
            }
            set { Assign(new JSONData(value)); }
        }

        public virtual long AsLong
        {
            get
            {
                string text = Value;
                long result;
                if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                    return result;
                double d;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return (long)d;
                return 0;
            }
            set { Assign(new JSONData(value)); }
        }

        public virtual float AsFloat
        {
            get
            {
                float result;
                if (float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                    return result;
                return 0f;
            }
            set { Assign(new JSONData(value)); }
        }

        public virtual double AsDouble
        {
            get
            {
                double result;
                if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                    return result;
                return 0d;
            }
            set { Assign(new JSONData(value)); }
        }

        /// <summary>
        /// "true"/"false" as written, a number is true when not 0, any other non-empty text is true.
        /// </summary>
        public virtual bool AsBool
        {
            get
            {
                string text = Value;
                bool result;
                if (bool.TryParse(text, out result))
                    return result;
                double d;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return d != 0;
                return !string.IsNullOrEmpty(text);
            }
            set { Assign(new JSONData(value)); }
        }

        #endregion

        #region text

        public static JSONNode Parse(string json)
        {
            return JSON.Parse(json);
        }

        /// <summary>
        /// The node as JSON text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            WriteTo(builder);
            return builder.ToString();
        }

        /// <summary>
        /// A bare node has no value and writes as null.
        /// </summary>
        internal virtual void WriteTo(StringBuilder builder)
        {
            builder.Append("null");
        }

        internal static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else
                            builder.Append(c);
                        break;
                }
            }
            builder.Append('"');
        }

        #endregion

        #region operators

        public static implicit operator JSONNode(string value)
        {
            return new JSONData(value);
        }

        /// <summary>
        /// Null for a null or missing node, otherwise Value.
        /// </summary>
        public static implicit operator string(JSONNode node)
        {
            return node == null ? null : node.Value;
        }

        /// <summary>
        /// A missing node equals null; otherwise nodes compare by reference.
        /// </summary>
        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b))
                return true;
            bool aIsNull = ReferenceEquals(a, null) || a.IsMissing;
            JSONNode bNode = b as JSONNode;
            bool bIsNull = ReferenceEquals(b, null) || (!ReferenceEquals(bNode, null) && bNode.IsMissing);
            return aIsNull && bIsNull;
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        #endregion
    }

    /// <summary>
    /// What a lookup of an absent key or index returns. It holds its parent and key; the first
    /// write makes the real node (value, object or array as the write needs) and stores it in the
    /// parent, and later reads and writes go to that node.
    /// </summary>
    internal sealed class JSONLazyCreator : JSONNode
    {
        private readonly JSONNode parent;
        private readonly string key;
        private JSONNode created;

        public JSONLazyCreator(JSONNode parent, string key)
        {
            this.parent = parent;
            this.key = key;
        }

        internal override bool IsMissing
        {
            get { return ReferenceEquals(created, null); }
        }

        private void Attach(JSONNode node)
        {
            created = node;
            if (key == null)
                parent.Add(node);
            else
                parent[key] = node;
        }

        private T Materialize<T>() where T : JSONNode, new()
        {
            T existing = created as T;
            if (!ReferenceEquals(existing, null))
                return existing;
            T node = new T();
            Attach(node);
            return node;
        }

        public override JSONNode this[string key]
        {
            get { return ReferenceEquals(created, null) ? new JSONLazyCreator(this, key) : created[key]; }
            set { Materialize<JSONClass>()[key] = value; }
        }

        public override JSONNode this[int index]
        {
            get { return ReferenceEquals(created, null) ? new JSONLazyCreator(this, null) : created[index]; }
            set { Materialize<JSONArray>()[index] = value; }
        }

        public override string Value
        {
            get { return ReferenceEquals(created, null) ? "" : created.Value; }
            set { base.Value = value; }
        }

        public override int Count
        {
            get { return ReferenceEquals(created, null) ? 0 : created.Count; }
        }

        public override IEnumerable<JSONNode> Childs
        {
            get { return ReferenceEquals(created, null) ? base.Childs : created.Childs; }
        }

        public override void Add(string key, JSONNode item)
        {
            if (string.IsNullOrEmpty(key))
                Materialize<JSONArray>().Add(key, item);
            else
                Materialize<JSONClass>().Add(key, item);
        }

        public override bool ContainsKey(string key)
        {
            return !ReferenceEquals(created, null) && created.ContainsKey(key);
        }

        public override JSONNode Remove(string key)
        {
            return ReferenceEquals(created, null) ? null : created.Remove(key);
        }

        public override JSONArray AsArray
        {
            get { return Materialize<JSONArray>(); }
        }

        public override JSONClass AsObject
        {
            get { return Materialize<JSONClass>(); }
        }

        protected override void Replace(JSONNode node)
        {
            if (ReferenceEquals(created, null))
                Attach(Stored(node));
        }

        protected override void Assign(JSONData data)
        {
            JSONData existing = created as JSONData;
            if (!ReferenceEquals(existing, null))
                existing.CopyFrom(data);
            else
                Attach(data);
        }

        internal override void WriteTo(StringBuilder builder)
        {
            if (!ReferenceEquals(created, null))
                created.WriteTo(builder);
        }
    }
}
