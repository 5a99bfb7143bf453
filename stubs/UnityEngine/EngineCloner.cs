// Stand-in for the Unity engine: Instantiate's copy of an object. A GameObject is copied with its
// children and components; a script's serialized fields (public or [SerializeField]) are copied, and
// references into the copied hierarchy point at the copies, as the engine's serializer does (also inside
// [Serializable] objects and structs). A script on Vexe's BetterBehaviour is serialized by Vexe, which also keeps
// the public auto-properties of the objects it holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (srcGo == null)
			{
				Object copy = original.CloneObject();
				copy.name = original.name + "(Clone)";
				ScriptableObject so = copy as ScriptableObject;
				if (so != null)
				{
					World.Register(so);
					Messages.Call(so, "Awake");
					Messages.Call(so, "OnEnable");
				}
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject go = CloneTree(srcGo, map, pairs);
			go.name = srcGo.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, map);

			Transform t = go.transform;
			World.AddRoot(go, World.ActiveScene);
			if (parent != null)
			{
				World.RemoveRoot(go);
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			if (position.HasValue)
			{
				t.position = position.Value;
				t.rotation = rotation.Value;
			}
			else if (parent != null && worldSpace)
			{
				Transform src = srcGo.transform;
				t.position = src.position;
				t.rotation = src.rotation;
			}
			if (go.activeInHierarchy) World.Activate(go);
			return original is GameObject ? (Object)go : map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.name, false);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			World.Register(go);
			foreach (Component c in src.m_Components)
			{
				if (c.m_Destroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_GameObject = go;
				map[c] = copy;
				Transform ct = copy as Transform;
				if (ct != null) go.SetTransform(ct);
				else go.m_Components.Add(copy);
				World.Register(copy);
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in src.transform.m_Children)
			{
				if (child.m_Destroyed) continue;
				GameObject cg = CloneTree(child.gameObject, map, pairs);
				cg.transform.m_Parent = go.transform;
				go.transform.m_Children.Add(cg.transform);
			}
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		// The engine's own components keep their state in private fields: all of them are copied.
		// A game class keeps what the serializer keeps: public or [SerializeField] fields, not [NonSerialized], nor an
		// array of more than one dimension (such a field keeps its initializer).
		static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] result;
			if (s_Fields.TryGetValue(type, out result)) return result;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				if (t == typeof(Behaviour) || t == typeof(Transform))
				{
					foreach (string n in t == typeof(Behaviour) ? new[] { "m_Enabled" } : new[] { "m_LocalPosition", "m_LocalRotation", "m_LocalScale" })
						list.Add(t.GetField(n, BindingFlags.Instance | BindingFlags.NonPublic));
					continue;
				}
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || (f.IsInitOnly || f.FieldType.IsArray && f.FieldType.GetArrayRank() > 1) && !engine) continue;
					if (engine || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
				}
			}
			result = list.ToArray();
			s_Fields[type] = result;
			return result;
		}

		// As the serializer leaves a new script: a serialized field that is null holds an empty array, an empty
		// list, an empty string or a new [Serializable] object of a class that is not generic (nested as deep as the
		// serializer goes; a HashSet or Dictionary it leaves alone).
		internal static void FillSerializedDefaults(object target, int depth = 0)
		{
			if (depth > 7 || target.GetType().Assembly == typeof(Object).Assembly) return;
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				if (f.GetValue(target) != null || f.DeclaringType.Assembly == typeof(Object).Assembly) continue;
				Type type = f.FieldType;
				object value = null;
				if (type == typeof(string)) value = "";
				else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
				else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(type);
				else if (type.IsClass && !type.IsAbstract && !type.IsGenericType && !typeof(Object).IsAssignableFrom(type) && type.IsSerializable
					&& !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
				{
					value = Activator.CreateInstance(type);
					FillSerializedDefaults(value, depth + 1);
				}
				if (value != null) f.SetValue(target, value);
			}
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			bool vexe = false;
			for (Type t = src.GetType(); t != null && !vexe; t = t.BaseType) vexe = t.FullName == "Vexe.Runtime.Types.BetterBehaviour";
			foreach (FieldInfo f in Fields(src.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), map, 0, vexe));
		}

		// A field of a [Serializable] object or struct that the serializer keeps: public or [SerializeField]; with
		// Vexe also the backing field of an auto-property whose getter is public.
		static bool Serialized(FieldInfo f, bool vexe)
		{
			if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) return false;
			if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) return true;
			if (!vexe || !f.Name.StartsWith("<") || !f.Name.EndsWith(">k__BackingField")) return false;
			PropertyInfo p = f.DeclaringType.GetProperty(f.Name.Substring(1, f.Name.IndexOf('>') - 1),
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
			return p != null && p.GetGetMethod() != null && p.CanWrite;
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth, bool vexe)
		{
			if (value == null || value is string || value is Delegate) return value;
			Type type = value.GetType();
			if (type.IsValueType && (type.IsPrimitive || type.IsEnum || type.Assembly == typeof(object).Assembly || type.Assembly == typeof(Object).Assembly))
				return value;
			Object uo = value as Object;
			if (uo != null)
			{
				Object mapped;
				return map.TryGetValue(uo, out mapped) ? mapped : value;
			}
			if (depth > 7) return value;
			Array array = value as Array;
			if (array != null)
			{
				Array copy = (Array)array.Clone();
				if (array.Rank == 1)
					for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1, vexe), i);
				return copy;
			}
			IList list = value as IList;
			if (list != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in list) copy.Add(CopyValue(item, map, depth + 1, vexe));
				return copy;
			}
			if (type.IsGenericType && type.Namespace == "System.Collections.Generic")
			{
				try { return Activator.CreateInstance(type, value); }
				catch (MissingMethodException) { return value; }
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract)
			{
				object copy;
				ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				copy = ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
				for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (Serialized(f, vexe))
							f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1, vexe));
				return copy;
			}
			return value;
		}
	}
}
