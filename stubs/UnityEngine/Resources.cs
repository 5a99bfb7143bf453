// Stand-in for the Unity engine: Resources, TextAsset and ResourceRequest. Assets come from the files in
// every "Resources" folder under Application.dataPath: a text file (.txt .json .bytes .xml .csv .html
// .htm .yaml .fnt) loads as a TextAsset, and a ScriptableObject asset kept as a .json file of its fields
// loads as that ScriptableObject (asked for by its type, or named by the file's "m_Script"). Art that is not
// here loads as a blank placeholder (Texture/Texture2D/Sprite); a prefab or any other asset that is not here
// loads as null, as the engine answers a missing path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		public TextAsset() : this("") { }

		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }

		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }

		public byte[] bytes { get { return m_Bytes; } }

		public override string ToString() { return text; }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset { get { return m_Asset; } }
	}

	public class Resources
	{
		static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };

		// Resource path (no extension, '/' separated) -> files with that path in some Resources folder.
		static Dictionary<string, List<string>> s_Index;
		static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

		internal static void Reset()
		{
			s_Index = null;
			s_Loaded.Clear();
		}

		static Dictionary<string, List<string>> Index()
		{
			if (s_Index != null) return s_Index;
			s_Index = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
			if (Application.dataPath.Length == 0 || !Directory.Exists(Application.dataPath)) return s_Index;
			foreach (string dir in Directory.GetDirectories(Application.dataPath, "Resources", SearchOption.AllDirectories))
				foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				{
					string ext = Path.GetExtension(file).ToLowerInvariant();
					if (ext == ".cs" || ext == ".meta") continue;
					string rel = Path.GetRelativePath(dir, file).Replace('\\', '/');
					string key = rel.Substring(0, rel.Length - ext.Length);
					List<string> list;
					if (!s_Index.TryGetValue(key, out list)) s_Index[key] = list = new List<string>();
					list.Add(file);
				}
			return s_Index;
		}

		static bool IsText(string file) { return Array.IndexOf(s_TextExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			Object cached;
			if (s_Loaded.TryGetValue(key, out cached) && cached) return cached;
			Object asset = LoadFile(path, systemTypeInstance) ?? Placeholder(path, systemTypeInstance);
			if (asset != null) s_Loaded[key] = asset;
			return asset;
		}

		static Object LoadFile(string path, Type type)
		{
			List<string> files;
			if (path == null || !Index().TryGetValue(path.Trim('/'), out files)) return null;
			foreach (string file in files)
			{
				if (!IsText(file)) continue;
				Type script = AssetBundle.ScriptOf(file);
				if (script != null && type.IsAssignableFrom(script)) type = script;
				if (type.IsAssignableFrom(typeof(TextAsset)))
					return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
				if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && Path.GetExtension(file).ToLowerInvariant() == ".json")
				{
					ScriptableObject so = ScriptableObject.CreateInstance(type);
					so.name = Path.GetFileNameWithoutExtension(file);
					JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
					return so;
				}
			}
			return null;
		}

		// Art that is not here: a blank texture or sprite, so that the views still have something to show.
		static Object Placeholder(string path, Type type)
		{
			string n = Path.GetFileName(path ?? "");
			if (type == typeof(Texture) || type == typeof(Texture2D))
				return new Texture2D(4, 4) { name = n };
			if (type == typeof(Sprite))
			{
				Sprite sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
				sprite.name = n;
				return sprite;
			}
			return null;
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

		public static T[] LoadAll<T>(string path) where T : Object
		{
			Object[] all = LoadAll(path, typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
			return result;
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string prefix = path.Trim('/');
			List<Object> result = new List<Object>();
			foreach (string key in Index().Keys)
			{
				if (prefix.Length > 0 && !key.Equals(prefix, StringComparison.OrdinalIgnoreCase) && !key.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase)) continue;
				Object asset = LoadFile(key, systemTypeInstance);
				if (asset != null) result.Add(asset);
			}
			return result.ToArray();
		}

		// Finishes on the next frame, as a load from disk does.
		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest request = new ResourceRequest();
			request.m_Asset = Load(path, type);
			Pending.Add(() =>
			{
				request.Complete();
				return true;
			});
			return request;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> kv in new List<KeyValuePair<string, Object>>(s_Loaded))
				if (ReferenceEquals(kv.Value, assetToUnload)) s_Loaded.Remove(kv.Key);
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			Pending.Add(() =>
			{
				op.Complete();
				return true;
			});
			return op;
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in World.FindObjects(typeof(T), true)) list.Add((T)o);
			foreach (Object o in s_Loaded.Values)
				if (o is T && o && !list.Contains((T)o)) list.Add((T)o);
			return list.ToArray();
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> list = new List<Object>(World.FindObjects(type, true));
			foreach (Object o in s_Loaded.Values)
				if (type.IsInstanceOfType(o) && o && !list.Contains(o)) list.Add(o);
			return list.ToArray();
		}
	}
}
