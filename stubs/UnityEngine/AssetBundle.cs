// Stand-in for the Unity engine: AssetBundle, AssetBundleManifest, the bundle requests and Hash128.
// A bundle is what exists under the given path: a folder whose files are its assets (found by file name or by
// path inside the folder, without extension). A path with nothing there gives null, as the engine does; so does
// loading a bundle that is already loaded. Text files load as TextAsset (or, from .json, as the ScriptableObject
// type asked for or the one its "m_Script" names); missing art asked for as Texture/Sprite loads as a blank placeholder, as in Resources; the
// manifest asset ("AssetBundleManifest") reads AssetBundleManifest.json: {"bundle": ["dependency", ...], ...}.
// Caching: the engine's cache of downloaded bundles, which this player does not keep.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		static readonly List<string> s_LoadedPaths = new List<string>();

		string m_Path;

		internal static void Reset() { s_LoadedPaths.Clear(); }

		public static AssetBundle LoadFromFile(string path)
		{
			string full = Path.GetFullPath(path);
			if (!Directory.Exists(full) && !File.Exists(full)) return null;
			if (s_LoadedPaths.Contains(full))
			{
				Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
				return null;
			}
			s_LoadedPaths.Add(full);
			AssetBundle bundle = new AssetBundle { m_Path = full };
			bundle.name = Path.GetFileName(full.TrimEnd('/', '\\'));
			return bundle;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			AssetBundleCreateRequest request = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
			Pending.Add(() =>
			{
				request.Complete();
				return true;
			});
			return request;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			s_LoadedPaths.Remove(m_Path);
			m_Destroyed = true;
		}

		string[] Files()
		{
			return Directory.Exists(m_Path) ? Directory.GetFiles(m_Path, "*", SearchOption.AllDirectories) : new string[0];
		}

		string FindFile(string assetName)
		{
			string wanted = assetName.Replace('\\', '/').Trim('/');
			foreach (string file in Files())
			{
				string rel = Path.GetRelativePath(m_Path, file).Replace('\\', '/');
				string relNoExt = Path.ChangeExtension(rel, null);
				if (string.Equals(rel, wanted, StringComparison.OrdinalIgnoreCase) || string.Equals(relNoExt, wanted, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(Path.GetFileNameWithoutExtension(file), wanted, StringComparison.OrdinalIgnoreCase)
					|| wanted.EndsWith("/" + relNoExt, StringComparison.OrdinalIgnoreCase) || wanted.EndsWith("/" + rel, StringComparison.OrdinalIgnoreCase))
					return file;
			}
			return null;
		}

		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

		public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

		public Object LoadAsset(string name, Type type)
		{
			if (m_Destroyed) return null;
			if (name == "AssetBundleManifest" && type.IsAssignableFrom(typeof(AssetBundleManifest)))
			{
				string manifestFile = FindFile("AssetBundleManifest");
				return manifestFile != null ? new AssetBundleManifest(File.ReadAllText(manifestFile)) { name = name } : null;
			}
			string file = FindFile(name);
			if (file != null && Path.GetExtension(file).ToLowerInvariant() != ".unity")
			{
				Type script = ScriptOf(file);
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
			if (type == typeof(Texture) || type == typeof(Texture2D) || type == typeof(Sprite)) return Resources.Load(name, type);
			return null;
		}

		// The class of a .json asset, as the engine knows each asset's class: the ScriptableObject its "m_Script" names.
		internal static Type ScriptOf(string file)
		{
			if (Path.GetExtension(file).ToLowerInvariant() != ".json") return null;
			var match = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(file), "\"m_Script\"\\s*:\\s*\"([^\"]+)\"");
			if (!match.Success) return null;
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(match.Groups[1].Value);
				if (t != null && typeof(ScriptableObject).IsAssignableFrom(t)) return t;
			}
			return null;
		}

		public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			AssetBundleRequest request = new AssetBundleRequest { asset = LoadAsset(name, type) };
			Pending.Add(() =>
			{
				request.Complete();
				return true;
			});
			return request;
		}

		public string[] GetAllScenePaths()
		{
			List<string> scenes = new List<string>();
			foreach (string file in Files())
				if (Path.GetExtension(file).ToLowerInvariant() == ".unity") scenes.Add(Path.GetRelativePath(m_Path, file).Replace('\\', '/'));
			return scenes.ToArray();
		}
	}

	// The engine's cache of downloaded bundles: this player keeps none, so there is nothing to clear.
	public static class Caching
	{
		public static bool ClearCache() { return true; }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class AssetBundleManifest : Object
	{
		readonly Dictionary<string, string[]> m_Dependencies;

		internal AssetBundleManifest(string json)
		{
			m_Dependencies = JsonSerializer.Deserialize<Dictionary<string, string[]>>(json) ?? new Dictionary<string, string[]>();
		}

		public string[] GetAllDependencies(string assetBundleName)
		{
			List<string> all = new List<string>();
			AddDependencies(assetBundleName, all);
			return all.ToArray();
		}

		void AddDependencies(string bundle, List<string> all)
		{
			string[] deps;
			if (!m_Dependencies.TryGetValue(bundle, out deps)) return;
			foreach (string d in deps)
				if (!all.Contains(d))
				{
					all.Add(d);
					AddDependencies(d, all);
				}
		}
	}

	public struct Hash128 : IEquatable<Hash128>
	{
		readonly ulong m_High;
		readonly ulong m_Low;

		Hash128(ulong high, ulong low)
		{
			m_High = high;
			m_Low = low;
		}

		// 32 hex digits; a shorter string is read as far as it goes.
		public static Hash128 Parse(string hashString)
		{
			string hex = (hashString ?? "").Trim().PadRight(32, '0').Substring(0, 32);
			ulong high, low;
			if (!ulong.TryParse(hex.Substring(0, 16), System.Globalization.NumberStyles.HexNumber, null, out high)
				|| !ulong.TryParse(hex.Substring(16), System.Globalization.NumberStyles.HexNumber, null, out low))
				return new Hash128();
			return new Hash128(high, low);
		}

		public override string ToString() { return m_High.ToString("x16") + m_Low.ToString("x16"); }

		public bool Equals(Hash128 other) { return m_High == other.m_High && m_Low == other.m_Low; }

		public override bool Equals(object obj) { return obj is Hash128 && Equals((Hash128)obj); }

		public override int GetHashCode() { return m_High.GetHashCode() ^ m_Low.GetHashCode() * 397; }

		public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }

		public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }
	}
}
