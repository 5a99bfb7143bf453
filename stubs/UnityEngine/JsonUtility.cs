// Stand-in for the Unity engine: JsonUtility, the engine's JSON over the fields its serializer keeps:
// public or [SerializeField] instance fields, not [NonSerialized] or readonly; nested classes and
// structs only when [Serializable]; arrays and List<T> of those; enums as numbers; no dictionaries,
// properties or object/interface fields. Real JSON through System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		public static string ToJson(object obj)
		{
			return ToJson(obj, false);
		}

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
				return "";
			var type = obj.GetType();
			if (type.IsPrimitive || obj is string || type.IsEnum || IsList(type))
				return "{}";
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
					WriteObject(writer, obj);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		public static T FromJson<T>(string json)
		{
			return (T)FromJson(json, typeof(T));
		}

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json))
				return null;
			if (type == null)
				throw new ArgumentNullException("type");
			if (typeof(Object).IsAssignableFrom(type))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			var obj = New(type);
			Overwrite(json, ref obj);
			return obj;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json))
				return;
			if (objectToOverwrite == null)
				throw new ArgumentNullException("objectToOverwrite");
			if (objectToOverwrite.GetType().IsValueType)
				throw new ArgumentException("Cannot overwrite a value type: it is passed as a copy.");
			Overwrite(json, ref objectToOverwrite);
		}

		private static void Overwrite(string json, ref object obj)
		{
			try
			{
				using (var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
				{
					if (doc.RootElement.ValueKind != JsonValueKind.Object)
						throw new ArgumentException("JSON must represent an object type.");
					ReadObject(doc.RootElement, ref obj);
				}
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}

		// ---- which fields ----

		private static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] result;
			lock (s_Fields)
			{
				if (s_Fields.TryGetValue(type, out result))
					return result;
			}
			var chain = new List<Type>();
			for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
			{
				// The engine's own bases (MonoBehaviour, ScriptableObject...) hold no user data.
				if (typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly)
					break;
				chain.Insert(0, t);
			}
			var list = new List<FieldInfo>();
			foreach (var t in chain)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					var engineStruct = t.IsValueType && t.Assembly == typeof(Object).Assembly;
					if (!(f.IsPublic || engineStruct || f.IsDefined(typeof(SerializeField), true)))
						continue;
					if (Supported(f.FieldType))
						list.Add(f);
				}
			}
			result = list.ToArray();
			lock (s_Fields)
				s_Fields[type] = result;
			return result;
		}

		private static bool IsList(Type type)
		{
			return type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
		}

		private static Type ElementType(Type type)
		{
			return type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
		}

		private static bool Supported(Type type)
		{
			if (IsList(type))
			{
				if (type.IsArray && type.GetArrayRank() != 1)
					return false;
				var element = ElementType(type);
				return !IsList(element) && Supported(element);
			}
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal))
				return type != typeof(IntPtr) && type != typeof(UIntPtr);
			if (typeof(Object).IsAssignableFrom(type))
				return true;
			if (type.IsAbstract || type.IsInterface || type == typeof(object) || type.IsGenericTypeDefinition)
				return false;
			if (typeof(Delegate).IsAssignableFrom(type))
				return false;
			if (type.Assembly == typeof(Object).Assembly && type.IsValueType)
				return true;
			if (type.Namespace != null && type.Namespace.StartsWith("System"))
				return false;
			return type.IsDefined(typeof(SerializableAttribute), false);
		}

		private static object New(Type type)
		{
			if (type.IsValueType)
				return Activator.CreateInstance(type);
			if (type == typeof(string))
				return "";
			var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
		}

		// ---- writing ----

		private static void WriteObject(Utf8JsonWriter writer, object obj)
		{
			writer.WriteStartObject();
			foreach (var f in Fields(obj.GetType()))
			{
				writer.WritePropertyName(f.Name);
				WriteValue(writer, f.FieldType, f.GetValue(obj));
			}
			writer.WriteEndObject();
		}

		/// <summary>
		/// Nested [Serializable] classes are written with no depth limit here, unlike Unity's
		/// serializer, which stops after ten levels of nesting and logs a warning.
		/// </summary>
		private static void WriteValue(Utf8JsonWriter writer, Type type, object value)
		{
			if (type == typeof(string))
			{
				writer.WriteStringValue((string)value ?? "");
				return;
			}
			if (type.IsEnum)
			{
				writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
				return;
			}
			if (type == typeof(bool))
			{
				writer.WriteBooleanValue((bool)value);
				return;
			}
			if (type == typeof(float) || type == typeof(double))
			{
				var d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				if (double.IsNaN(d) || double.IsInfinity(d))
					writer.WriteRawValue(double.IsNaN(d) ? "NaN" : d > 0 ? "Infinity" : "-Infinity", true);
				else if (type == typeof(float))
					writer.WriteNumberValue((float)value);
				else
					writer.WriteNumberValue(d);
				return;
			}
			if (type == typeof(char))
			{
				writer.WriteNumberValue((int)(char)value);
				return;
			}
			if (type == typeof(ulong))
			{
				writer.WriteNumberValue((ulong)value);
				return;
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
				return;
			}
			if (IsList(type))
			{
				writer.WriteStartArray();
				if (value != null)
				{
					var element = ElementType(type);
					foreach (var item in (IEnumerable)value)
						WriteValue(writer, element, item);
				}
				writer.WriteEndArray();
				return;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				var o = value as Object;
				writer.WriteStartObject();
				writer.WriteNumber("instanceID", o != null ? o.GetInstanceID() : 0);
				writer.WriteEndObject();
				return;
			}
			// A serializable class is never null to the serializer: a missing one is written empty.
			WriteObject(writer, value ?? New(type));
		}

		// ---- reading ----

		private static void ReadObject(JsonElement element, ref object obj)
		{
			foreach (var f in Fields(obj.GetType()))
			{
				JsonElement value;
				if (!Find(element, f, out value))
					continue;
				var current = f.GetValue(obj);
				object result;
				if (Read(value, f.FieldType, current, out result))
					f.SetValue(obj, result);
			}
		}

		private static bool Find(JsonElement element, FieldInfo f, out JsonElement value)
		{
			if (element.TryGetProperty(f.Name, out value))
				return true;
			foreach (FormerlySerializedAsAttribute former in f.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false))
				if (element.TryGetProperty(former.oldName, out value))
					return true;
			return false;
		}

		private static bool Read(JsonElement value, Type type, object current, out object result)
		{
			result = null;
			if (type == typeof(string))
			{
				if (value.ValueKind == JsonValueKind.String)
					result = value.GetString();
				else if (value.ValueKind == JsonValueKind.Null)
					result = null;
				else if (value.ValueKind == JsonValueKind.Number || value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False)
					result = value.GetRawText();
				else
					return false;
				return true;
			}
			if (type == typeof(bool))
			{
				if (value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False)
				{
					result = value.GetBoolean();
					return true;
				}
				if (value.ValueKind == JsonValueKind.Number)
				{
					result = value.GetDouble() != 0;
					return true;
				}
				return false;
			}
			if (type.IsEnum || type.IsPrimitive || type == typeof(decimal))
			{
				double number;
				if (value.ValueKind == JsonValueKind.Number)
					number = value.GetDouble();
				else if (value.ValueKind != JsonValueKind.String || !double.TryParse(value.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
					return false;
				if (type.IsEnum)
					result = Enum.ToObject(type, (long)number);
				else if (type == typeof(float))
					result = (float)number;
				else if (type == typeof(double))
					result = number;
				else if (type == typeof(long) && value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out var l))
					result = l;
				else if (type == typeof(ulong) && value.ValueKind == JsonValueKind.Number && value.TryGetUInt64(out var ul))
					result = ul;
				else if (type == typeof(char))
					result = (char)(int)number;
				else
					result = Convert.ChangeType(Math.Truncate(number), type, CultureInfo.InvariantCulture);
				return true;
			}
			if (IsList(type))
			{
				if (value.ValueKind != JsonValueKind.Array)
					return false;
				var element = ElementType(type);
				var items = new List<object>();
				foreach (var item in value.EnumerateArray())
				{
					object read;
					if (!Read(item, element, null, out read))
						read = element.IsValueType ? Activator.CreateInstance(element) : null;
					items.Add(read);
				}
				if (type.IsArray)
				{
					var array = Array.CreateInstance(element, items.Count);
					for (var i = 0; i < items.Count; i++)
						array.SetValue(items[i], i);
					result = array;
				}
				else
				{
					var list = (IList)Activator.CreateInstance(type);
					foreach (var item in items)
						list.Add(item);
					result = list;
				}
				return true;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				// References to engine objects cannot be rebuilt from text: the field keeps its value.
				return false;
			}
			if (value.ValueKind != JsonValueKind.Object)
				return false;
			var target = current ?? New(type);
			ReadObject(value, ref target);
			result = target;
			return true;
		}
	}
}
