// Stand-in for the Unity engine: PlayerPrefs, kept in the file PlayerPrefs.json under
// Application.persistentDataPath (written by Save and when the application quits).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public class PlayerPrefs
	{
		// key -> [type ("i", "f" or "s"), value]
		static Dictionary<string, string[]> s_Values = new Dictionary<string, string[]>();

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		internal static void Reload()
		{
			s_Values = new Dictionary<string, string[]>();
			if (File.Exists(FilePath))
				s_Values = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)) ?? s_Values;
		}

		static string Get(string key, string type)
		{
			string[] v;
			return s_Values.TryGetValue(key, out v) && v[0] == type ? v[1] : null;
		}

		public static void SetInt(string key, int value) { s_Values[key] = new[] { "i", value.ToString(CultureInfo.InvariantCulture) }; }

		public static int GetInt(string key) { return GetInt(key, 0); }

		public static int GetInt(string key, int defaultValue)
		{
			string v = Get(key, "i");
			return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static void SetFloat(string key, float value) { s_Values[key] = new[] { "f", value.ToString("R", CultureInfo.InvariantCulture) }; }

		public static float GetFloat(string key) { return GetFloat(key, 0f); }

		public static float GetFloat(string key, float defaultValue)
		{
			string v = Get(key, "f");
			return v != null ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static void SetString(string key, string value) { s_Values[key] = new[] { "s", value ?? "" }; }

		public static string GetString(string key) { return GetString(key, ""); }

		public static string GetString(string key, string defaultValue) { return Get(key, "s") ?? defaultValue; }

		public static bool HasKey(string key) { return s_Values.ContainsKey(key); }

		public static void DeleteKey(string key) { s_Values.Remove(key); }

		public static void DeleteAll() { s_Values.Clear(); }

		public static void Save()
		{
			// With an empty persistentDataPath, Save writes nothing and the values live only in
			// memory, whereas Unity keeps prefs in its own platform store (such as the Windows
			// registry or a macOS plist) whatever persistentDataPath is.
			if (Application.persistentDataPath.Length == 0) return;
			File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Values));
		}
	}
}
