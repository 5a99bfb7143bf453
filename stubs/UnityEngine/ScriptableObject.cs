// Stand-in for the Unity engine: ScriptableObject, a data object of the game not attached to a GameObject.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			// Activator throws for an abstract type, where Unity logs an error and returns null.
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Cloner.FillSerializedDefaults(so);
			World.Register(so);
			Messages.Call(so, "Awake");
			Messages.Call(so, "OnEnable");
			return so;
		}

		public static ScriptableObject CreateInstance(string className)
		{
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				foreach (Type t in a.GetTypes())
					if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
			Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name.");
			return null;
		}

		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}
}
