using System;
using System.Collections;
using System.Collections.Generic;

namespace Assets.modules.utils.Json
{
    /// <summary>
    /// Reading and writing a node as a value of a type known only at run time, for the model
    /// fields that reflection maps to JSON keys.
    /// </summary>
    public partial class JSONNode
    {
        /// <summary>
        /// The node as a value of type: strings, numbers, bool, enums (by name or number), their
        /// nullable forms (JSON null gives null), arrays and lists of those (from an array) and nodes. Any
        /// other type throws NotImplementedException.
        /// </summary>
        public object As(Type type)
        {
            if (typeof(JSONNode).IsAssignableFrom(type))
                return type.IsInstanceOfType(this) ? this : null;

            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                JSONData data = this as JSONData;
                if (this == null || (data != null && data.IsJsonNull))
                    return null;
                return As(underlying);
            }

            if (type == typeof(string))
            {
                JSONData data = this as JSONData;
                return data != null && data.IsJsonNull ? null : Value;
            }
            if (type == typeof(int))
                return AsInt;
            if (type == typeof(long))
                return AsLong;
            if (type == typeof(short))
                return (short)AsInt;
            if (type == typeof(byte))
                return (byte)AsInt;
            if (type == typeof(float))
                return AsFloat;
            if (type == typeof(double))
                return AsDouble;
            if (type == typeof(bool))
                return AsBool;
            if (type.IsEnum)
            {
                int number;
                if (int.TryParse(Value, out number))
                    return Enum.ToObject(type, number);
                return Enum.Parse(type, Value);
            }
            Type itemType = ItemType(type);
            if (itemType != null)
            {
                JSONArray array = AsArray;
                if (array == null)
                    return null;
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                foreach (JSONNode item in array.Childs)
                    list.Add(item.As(itemType));
                if (!type.IsArray)
                    return list;
                Array items = Array.CreateInstance(itemType, list.Count);
                list.CopyTo(items, 0);
                return items;
            }
            throw new NotImplementedException("JSON value as " + type.FullName + " is not supported");
        }

        /// <summary>
        /// Writes value into this node as type says (the kinds As reads); null writes JSON null.
        /// Enums are written by name; a node value takes this node's place (for a missing node).
        /// </summary>
        public void SetAs(Type type, object value)
        {
            JSONNode node = value as JSONNode;
            if (value == null)
            {
                Assign(new JSONData((string)null));
            }
            else if (!ReferenceEquals(node, null))
            {
                Replace(node);
            }
            else if (value is IList && ItemType(type) != null)
            {
                JSONArray array = AsArray;
                if (array == null)
                    throw new NotImplementedException("JSON value of " + GetType().Name + " cannot hold a list");
                foreach (object item in (IList)value)
                    array[-1].SetAs(ItemType(type), item);
            }
            else
            {
                Assign(ValueData(Nullable.GetUnderlyingType(type) ?? type, value));
            }
        }

        /// <summary>
        /// The item type of an array or a List&lt;&gt;, or null for any other type.
        /// </summary>
        private static Type ItemType(Type type)
        {
            if (type.IsArray)
                return type.GetElementType();
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        private static JSONData ValueData(Type type, object value)
        {
            if (type == typeof(string))
                return new JSONData((string)value);
            if (type == typeof(int) || type == typeof(short) || type == typeof(byte))
                return new JSONData(Convert.ToInt32(value));
            if (type == typeof(long))
                return new JSONData((long)value);
            if (type == typeof(float))
                return new JSONData((float)value);
            if (type == typeof(double))
                return new JSONData((double)value);
            if (type == typeof(bool))
                return new JSONData((bool)value);
            if (type.IsEnum)
                return new JSONData(value.ToString());
            throw new NotImplementedException("JSON value of " + type.FullName + " is not supported");
        }
    }
}
