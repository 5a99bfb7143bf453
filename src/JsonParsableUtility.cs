/*
 * Wraps IJsonParsable objects in a two-field JSON envelope, with the type's full name under type
 * and the object's own data under data, and rebuilds them from it. FromJson checks both fields,
 * resolves the type, and refuses UnityEngine.Object types and types not implementing
 * IJsonParsable. It then creates an instance through a parameterless constructor and lets it read
 * the data node; every failure logs and returns null.
 */
using System;
using Assets.modules.utils.Json;

public static class JsonParsableUtility
	{
		public const string TYPE_KEY = "type";
		public const string TYPE_DATA = "data";
		public static readonly string[] FIELD_NAMES = new string[]{ TYPE_KEY, TYPE_DATA };

		public static IJsonParsable FromJson(JSONNode json)
		{
			if (!CheckJsonForFields (json, FIELD_NAMES)) {
				return null;
			}
            
			// Type.GetType with a name lacking an assembly searches only the calling assembly and
			// mscorlib, so only types from those that ToJson wrote resolve here.
			Type type = Type.GetType (json [TYPE_KEY]);
			if (type == null) {
				DebugConsole.Log ("Failed to get type " + json [TYPE_KEY]);
				return null;
			}

			if (type == typeof(UnityEngine.Object) || type.IsSubclassOf(typeof(UnityEngine.Object))) 
			{
				DebugConsole.Log ("UnityEngine.Object and derived types are not supported");
				return null;
			}

			if (!typeof(IJsonParsable).IsAssignableFrom (type)) {
				DebugConsole.Log (type.FullName + " is not assignable to IJsonParsable");
				return null;
			}

			IJsonParsable result = null;
			try {
				result = Activator.CreateInstance (type) as IJsonParsable;
			} catch (Exception e) {
				DebugConsole.Log ("Failed to create instance of " + type.FullName + ": " + e.Message);
				return null;
			}
			if (result == null) {
				DebugConsole.Log ("Failed to create instance of " + type.FullName);
				return null;
			}

			if (!result.InitFromJson (json [TYPE_DATA])) {
				return null;
			}

			return result;
		}

		public static JSONNode ToJson(IJsonParsable obj)
		{
			Type type = obj.GetType ();
			return new JSONClass () { 
				{ TYPE_KEY, type.FullName },
				{ TYPE_DATA, obj.ClassDataToJson () }
			};
		}

	    public static void LogError(string errorString)
	    {
	        DebugConsole.Log(errorString);
	    }

		/// <summary>
		/// Checks every name rather than stopping at the first gap, so each missing field is
		/// logged.
		/// </summary>
		public static bool CheckJsonForFields (JSONNode json, string[] fieldNames)
		{
			bool result = true;
			for (int i = 0; i < fieldNames.Length; i++) 
			{
				if (!json.ContainsKey(fieldNames[i])) 
				{
					result = false;
					LogError ("Json field is missing " + fieldNames[i]);
				}
			}
			return result;
		}
	}
