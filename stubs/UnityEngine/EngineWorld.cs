// Stand-in for the Unity engine: the world the engine keeps (live objects, scenes and their roots,
// activation and destruction with their messages, component lookups and message calls by reflection).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
	internal sealed class SceneData
	{
		static int s_NextHandle;

		public readonly int handle = ++s_NextHandle;
		public string name;
		public string path;
		public int buildIndex = -1;
		public bool isLoaded;
		public readonly List<GameObject> roots = new List<GameObject>();
	}

	internal static class World
	{
		static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		static readonly List<Component> s_Components = new List<Component>();
		static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
		static readonly List<Object> s_PendingDestroy = new List<Object>();
		static readonly List<Object> s_DelayedDestroy = new List<Object>();

		static World() { Reset(); }

		internal static readonly List<SceneData> Scenes = new List<SceneData>();
		internal static SceneData ActiveScene;
		internal static SceneData DontDestroyScene;

		// Everything of the old world counts as destroyed (compares equal to null), without messages.
		internal static void Reset()
		{
			foreach (GameObject go in s_GameObjects) go.OnDestroyObject();
			foreach (ScriptableObject so in s_ScriptableObjects) so.OnDestroyObject();
			s_GameObjects.Clear();
			s_Components.Clear();
			s_ScriptableObjects.Clear();
			s_PendingDestroy.Clear();
			s_DelayedDestroy.Clear();
			Scenes.Clear();
			DontDestroyScene = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };
			// The starting scene has an empty name and path here; in a Unity player it is the
			// first scene of the build, with its own name and path.
			ActiveScene = new SceneData { name = "", path = "", buildIndex = 0, isLoaded = true };
			Scenes.Add(ActiveScene);
		}

		// ---- registry ----

		internal static void Register(GameObject go) { s_GameObjects.Add(go); }

		internal static void Register(Component c) { s_Components.Add(c); }

		internal static void Register(ScriptableObject so) { s_ScriptableObjects.Add(so); }

		internal static IEnumerable<GameObject> LiveGameObjects()
		{
			for (int i = 0; i < s_GameObjects.Count; i++)
				if (!s_GameObjects[i].m_Destroyed) yield return s_GameObjects[i];
		}

		internal static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (Component c in s_Components)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.m_Destroyed) list.Add(mb);
			}
			return list;
		}

		internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
		{
			if (type.IsAssignableFrom(typeof(GameObject)))
				foreach (GameObject go in s_GameObjects.ToArray())
					if (!go.m_Destroyed && (includeInactive || go.activeInHierarchy)) yield return go;
			foreach (Component c in s_Components.ToArray())
				if (!c.m_Destroyed && type.IsInstanceOfType(c) && (includeInactive || c.gameObject.activeInHierarchy)) yield return c;
			foreach (ScriptableObject so in s_ScriptableObjects.ToArray())
				if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
		}

		// ---- scenes ----

		internal static void AddRoot(GameObject go, SceneData scene)
		{
			go.m_Scene = scene;
			if (!scene.roots.Contains(go)) scene.roots.Add(go);
		}

		internal static void RemoveRoot(GameObject go)
		{
			if (go.m_Scene != null) go.m_Scene.roots.Remove(go);
		}

		internal static List<GameObject> Roots(GameObject go) { return go.m_Scene.roots; }

		internal static void MoveToScene(GameObject go, SceneData scene)
		{
			RemoveRoot(go);
			AddRoot(go, scene);
		}

		// ---- activation ----

		// The object and its children; with activeOnly, not the children that are inactive themselves.
		static void Subtree(Transform t, List<GameObject> list, bool activeOnly)
		{
			list.Add(t.gameObject);
			foreach (Transform c in t.m_Children.ToArray())
				if (!activeOnly || c.gameObject.m_ActiveSelf) Subtree(c, list, activeOnly);
		}

		internal static void Activate(GameObject go)
		{
			List<GameObject> list = new List<GameObject>();
			Subtree(go.transform, list, true);
			foreach (GameObject o in list)
				foreach (Component c in o.m_Components.ToArray())
					if (!c.m_Destroyed && o.activeInHierarchy) AwakeAndEnable(c);
		}

		internal static void Deactivate(GameObject go)
		{
			List<GameObject> list = new List<GameObject>();
			Subtree(go.transform, list, true);
			foreach (GameObject o in list)
				foreach (Component c in o.m_Components.ToArray())
				{
					Behaviour b = c as Behaviour;
					if (b == null || b.m_Destroyed) continue;
					Messages.Disable(b);
					MonoBehaviour mb = b as MonoBehaviour;
					if (mb != null) mb.StopAllCoroutines();
				}
		}

		// Awake once while the object is active, then OnEnable when the behaviour is enabled.
		internal static void AwakeAndEnable(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Messages.Call(mb, "Awake");
			}
			if (mb.m_Enabled && !mb.m_EnableCalled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
			{
				mb.m_EnableCalled = true;
				Messages.Call(mb, "OnEnable");
			}
		}

		// ---- destruction ----

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (t > 0f)
			{
				obj.m_DestroyAt = Time.time + t;
				if (!s_DelayedDestroy.Contains(obj)) s_DelayedDestroy.Add(obj);
			}
			else if (!s_PendingDestroy.Contains(obj)) s_PendingDestroy.Add(obj);
		}

		// Destroys what Destroy asked for: at the end of the update loop and of the frame.
		internal static void FlushDestroy()
		{
			for (int i = s_DelayedDestroy.Count - 1; i >= 0; i--)
			{
				Object o = s_DelayedDestroy[i];
				if (o.m_Destroyed) s_DelayedDestroy.RemoveAt(i);
				else if (Time.time >= o.m_DestroyAt)
				{
					s_DelayedDestroy.RemoveAt(i);
					if (!s_PendingDestroy.Contains(o)) s_PendingDestroy.Add(o);
				}
			}
			while (s_PendingDestroy.Count > 0)
			{
				Object o = s_PendingDestroy[0];
				s_PendingDestroy.RemoveAt(0);
				DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				DestroyComponentMessages(c);
				if (c.gameObject != null) c.gameObject.m_Components.Remove(c);
				s_Components.Remove(c);
				c.OnDestroyObject();
				return;
			}
			ScriptableObject so = obj as ScriptableObject;
			if (so != null)
			{
				Messages.Call(so, "OnDisable");
				Messages.Call(so, "OnDestroy");
				s_ScriptableObjects.Remove(so);
			}
			obj.OnDestroyObject();
		}

		static void DestroyComponentMessages(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			Messages.Disable(mb);
			mb.StopAllCoroutines();
			mb.CancelInvoke();
			if (mb.m_Awoken) Messages.Call(mb, "OnDestroy");
		}

		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> all = new List<GameObject>();
			Subtree(go.transform, all, false);
			foreach (GameObject o in all)
				foreach (Component c in o.m_Components.ToArray())
					if (!c.m_Destroyed) DestroyComponentMessages(c);
			Transform parent = go.transform.m_Parent;
			if (parent != null) parent.m_Children.Remove(go.transform);
			else RemoveRoot(go);
			foreach (GameObject o in all)
			{
				o.OnDestroyObject();
				s_GameObjects.Remove(o);
				foreach (Component c in o.m_Components) s_Components.Remove(c);
			}
		}

		// Everything in the scene goes (a Single scene load).
		internal static void DestroyScene(SceneData scene)
		{
			foreach (GameObject go in scene.roots.ToArray()) DestroyNow(go);
			scene.roots.Clear();
		}
	}

	// GetComponent(s) in the object, its children or its parents.
	internal static class ComponentSearch
	{
		internal enum Scope { Self, Children, Parents }

		static List<GameObject> Objects(GameObject go, Scope scope, bool includeInactive)
		{
			List<GameObject> list = new List<GameObject>();
			if (scope == Scope.Self) list.Add(go);
			else if (scope == Scope.Parents)
			{
				for (Transform t = go.transform; t != null; t = t.m_Parent)
					if (includeInactive || t.gameObject.activeInHierarchy) list.Add(t.gameObject);
			}
			else AddChildren(go, list, includeInactive);
			return list;
		}

		static void AddChildren(GameObject go, List<GameObject> list, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			list.Add(go);
			foreach (Transform c in go.transform.m_Children) AddChildren(c.gameObject, list, includeInactive);
		}

		internal static Component First(GameObject go, Type type, Scope scope, bool includeInactive)
		{
			foreach (GameObject o in Objects(go, scope, includeInactive))
			{
				Component c = o.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		internal static Component[] Collect(GameObject go, Type type, Scope scope, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			foreach (GameObject o in Objects(go, scope, includeInactive))
				foreach (Component c in o.m_Components)
					if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
			return list.ToArray();
		}

		internal static T[] Collect<T>(GameObject go, Scope scope, bool includeInactive)
		{
			Component[] found = Collect(go, typeof(T), scope, includeInactive);
			T[] result = new T[found.Length];
			for (int i = 0; i < found.Length; i++) result[i] = (T)(object)found[i];
			return result;
		}
	}

	// Engine messages: methods found by name on the script's class (private ones too), called by reflection.
	internal static class Messages
	{
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> s_Cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

		internal static MethodInfo[] Find(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo[] found;
			if (s_Cache.TryGetValue(key, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
				if (list.Count > 0) break;
			}
			found = list.ToArray();
			s_Cache[key] = found;
			return found;
		}

		static MethodInfo Pick(MethodInfo[] methods, object arg, bool hasArg)
		{
			foreach (MethodInfo m in methods)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (hasArg && ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) return m;
			}
			foreach (MethodInfo m in methods)
				if (m.GetParameters().Length == 0) return m;
			return null;
		}

		internal static bool Has(object target, string name) { return Find(target.GetType(), name).Length > 0; }

		// Calls the message if the class has it; an exception is logged and the loop goes on.
		internal static object Call(object target, string name)
		{
			return Invoke(target, Pick(Find(target.GetType(), name), null, false), null, false);
		}

		internal static object Call(object target, string name, object arg)
		{
			return Invoke(target, Pick(Find(target.GetType(), name), arg, true), arg, true);
		}

		static object Invoke(object target, MethodInfo m, object arg, bool hasArg)
		{
			if (m == null) return null;
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 1 ? new object[] { arg } : null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, target as Object);
				return null;
			}
		}

		// SendMessage: every script of the object that has the method.
		internal static bool Send(GameObject go, string name, object value)
		{
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed) continue;
				MethodInfo m = Pick(Find(mb.GetType(), name), value, true);
				if (m == null) continue;
				received = true;
				object result = Invoke(mb, m, value, true);
				System.Collections.IEnumerator routine = result as System.Collections.IEnumerator;
				if (routine != null) mb.StartCoroutine(routine);
			}
			return received;
		}

		internal static void Disable(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.m_EnableCalled) return;
			mb.m_EnableCalled = false;
			Call(mb, "OnDisable");
		}
	}
}
