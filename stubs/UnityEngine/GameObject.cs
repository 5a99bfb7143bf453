// Stand-in for the Unity engine: GameObject, a named holder of components with its Transform,
// active state, tag and layer; activation runs Awake/OnEnable/OnDisable as the engine does.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal SceneData m_Scene;
		string m_Tag = "Untagged";
		Transform m_Transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, true) { }

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}

		// A bare object; Instantiate fills in its transform and components itself.
		internal GameObject(string name, bool withTransform)
		{
			this.name = name;
			if (withTransform)
			{
				m_Transform = new Transform();
				m_Transform.m_GameObject = this;
				m_Components.Add(m_Transform);
				World.Register(this);
				World.Register(m_Transform);
				World.AddRoot(this, World.ActiveScene);
			}
		}

		internal void SetTransform(Transform t)
		{
			m_Transform = t;
			t.m_GameObject = this;
			m_Components.Insert(0, t);
		}

		public Transform transform { get { return m_Transform; } }

		public GameObject gameObject { get { return this; } }

		public string tag
		{
			get { return m_Tag; }
			// Any string is taken as a tag here, unlike Unity, where setting a tag that is not
			// defined in the project throws.
			set { m_Tag = value ?? "Untagged"; }
		}

		/// <summary>
		/// Any int is kept as the layer here, unlike Unity, which only takes layers 0 to 31 and
		/// logs an error for any other value.
		/// </summary>
		public int layer { get; set; }

		/// <summary>
		/// A tag that is not defined is simply compared as a string here, unlike Unity, which
		/// reports an undefined tag as an error.
		/// </summary>
		public bool CompareTag(string tag) { return m_Tag == tag; }

		public Scene scene { get { return new Scene(transform.root.gameObject.m_Scene); } }

		// ---- active state ----

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed) return false;
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
					if (!t.m_GameObject.m_ActiveSelf) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_Destroyed || m_ActiveSelf == value) return;
			Transform parent = m_Transform.m_Parent;
			bool parentActive = parent == null || parent.gameObject.activeInHierarchy;
			m_ActiveSelf = value;
			if (!parentActive) return;
			if (value) World.Activate(this);
			else World.Deactivate(this);
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		readonly List<Type> m_Adding = new List<Type>();

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform)) return m_Transform;
			// A requirement met by a component being added (two components that require each other) adds nothing.
			m_Adding.Add(componentType);
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type required in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (required != null && !required.IsAbstract && GetComponent(required) == null
						&& !m_Adding.Exists(required.IsAssignableFrom)) AddComponent(required);
			m_Adding.Remove(componentType);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			StandIn.Cloner.FillSerializedDefaults(c);
			c.m_GameObject = this;
			m_Components.Add(c);
			World.Register(c);
			if (activeInHierarchy) World.AwakeAndEnable(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			return null;
		}

		public T[] GetComponents<T>() { return ComponentSearch.Collect<T>(this, ComponentSearch.Scope.Self, true); }
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
		public Component[] GetComponents(Type type) { return ComponentSearch.Collect(this, type, ComponentSearch.Scope.Self, true); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return ComponentSearch.First(this, type, ComponentSearch.Scope.Children, includeInactive);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return ComponentSearch.Collect<T>(this, ComponentSearch.Scope.Children, includeInactive); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); result.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public void GetComponentsInChildren<T>(List<T> result) { GetComponentsInChildren(false, result); }
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return ComponentSearch.Collect(this, type, ComponentSearch.Scope.Children, includeInactive); }

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type) { return ComponentSearch.First(this, type, ComponentSearch.Scope.Parents, false); }

		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return ComponentSearch.Collect<T>(this, ComponentSearch.Scope.Parents, includeInactive); }
		public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInParent<T>(includeInactive)); }
		public Component[] GetComponentsInParent(Type type) { return GetComponentsInParent(type, false); }
		public Component[] GetComponentsInParent(Type type, bool includeInactive) { return ComponentSearch.Collect(this, type, ComponentSearch.Scope.Parents, includeInactive); }

		// ---- messages ----

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = false;
			foreach (Transform t in ComponentSearch.Collect<Transform>(this, ComponentSearch.Scope.Children, false))
				received |= Messages.Send(t.gameObject, methodName, parameter);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		// ---- find ----

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			string[] parts = name.TrimStart('/').Split('/');
			foreach (GameObject go in World.LiveGameObjects())
			{
				if (go.name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
				Transform t = go.transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0 && match; i--)
				{
					t = t.parent;
					match = t != null && t.name == parts[i];
				}
				if (match && name.StartsWith("/") && t.parent != null) match = false;
				if (match) return go;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws a
		/// UnityException.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in World.LiveGameObjects())
				if (go.m_Tag == tag && go.activeInHierarchy) return go;
			return null;
		}

		internal override void OnDestroyObject()
		{
			base.OnDestroyObject();
			foreach (Component c in m_Components) c.m_Destroyed = true;
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}
}
