/*
 * Loads Unity asset bundles and the assets, resources and scenes inside them, reading each bundle
 * either from the copies shipped in streaming assets or from downloaded copies in the persistent
 * folder. Startup reads the manifest bundle asynchronously. Loading a bundle by name waits for
 * that, loads its dependencies and then the bundle itself, and passes each result through
 * OnFinishedDownloading into the shared loadedBundles list, which every lookup searches by name
 * with the variant suffix stripped. The variant is the text after the last dot, and the active one
 * comes lazily from AssetBundleChooser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Assets.Modules.utils.FileUtils;
using Assets.Modules.utils.singletone;
using Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
	using System;
	using System.Collections;
	using System.IO;
	using Assets.Modules.utils.FileUtils;
	using Assets.Modules.utils.singletone;
	using Tools;
	using UnityEngine;
	using UnityEngine.SceneManagement;
	public class CommonAssetBundleManager : Singleton<CommonAssetBundleManager>
	{
		/// <summary>
		/// Raised by the ActiveVariant setter with the old and the new value, even when the two are
		/// equal.
		/// </summary>
		public event Action<string, string> ActiveVariantChanged;
		/// <summary>
		/// Prefix for the PlayerPrefs flag that records a passed CRC check for a downloaded bundle,
		/// so the file is hashed again only after the flag is cleared.
		/// </summary>
		private const string BUNDLE_VERIFIED_PREFS_KEY = "bundle_verified_";
		[Header("Список бандлов, которые не выгружаются из памяти")]
		[SerializeField]
		public string[] immortalBundles;
		public const string MANIFEST_BUNDLE_NAME = "manifest";
		/// <summary>
		/// Queued by AddSwapOperation, then applied and cleared in ProcessSwapOperations just
		/// before a scene is loaded from a bundle.
		/// </summary>
		private readonly List<AssetBundleSwapOperation> swapOperations = new List<AssetBundleSwapOperation>();
		/// <summary>
		/// Every bundle this manager tracks; it can hold destroyed entries, which each lookup skips
		/// with its null check, and UnloadUnusedBundles replaces the whole list.
		/// </summary>
		private List<AssetBundle> loadedBundles = new List<AssetBundle>();
		private const string RESOURCE_BUNDLE_NAME = "res";
		public const string RESOURCE_FOLDER_PATH = "Assets/_Project/Res";
		/// <summary>
		/// Both folders are assigned in Awake and end with a slash, so callers append file names
		/// directly; before Awake runs they are null.
		/// </summary>
		private static string _persistentBundleFolder;
		private static string _streaminBundleFolder;
		protected CommonAssetBundleManager()
		{
		}
		public static string PersistentBundleFolder
		{
			get
			{
				return _persistentBundleFolder;
			}
		}
		public static string StreaminBundleFolder
		{
			get
			{
				return _streaminBundleFolder;
			}
		}
		private string activeVariant;
		public string ActiveVariant
		{
			get
			{
				// Null means not yet resolved, while an empty string is a resolved value meaning
				// no chooser, so the chooser is asked again only if the stored value is null.
				if (activeVariant == null)
				{
					var activeVariantProvider = Singleton<AssetBundleChooser>.Instance;
					if (activeVariantProvider != null)
					{
						activeVariant = activeVariantProvider.ChosenVariant;
					}
					else
					{
						activeVariant = string.Empty;
					}
				}
				return activeVariant;
			}
			set
			{
				var oldValue = activeVariant;
				activeVariant = value;
				if (ActiveVariantChanged != null)
				{
					ActiveVariantChanged(oldValue, value);
				}
			}
		}
		private AssetBundleManifest manifest;
		public event Action<AssetBundle> BundleLoaded;
		public AssetBundleManifest Manifest
		{
			get
			{
				return manifest;
			}
		}
		public bool Initialized { get; private set; }
		protected override void Awake()
		{
			base.Awake();
			Initialized = false;
			// The folders must be set before Initialize, because DoInitialize builds the manifest
			// path from StreaminBundleFolder.
			_streaminBundleFolder = Application.streamingAssetsPath + "/bundles/";
			_persistentBundleFolder = PersistentDataPathProvider.persistentDataPath + "/bundles/";
			Initialize();
		}
		private bool initializing;
		public void Initialize()
		{
			// Prevents a second initialization coroutine; initializing is never cleared, and once
			// loading finishes Initialized also blocks further calls.
			if (Initialized || initializing)
			{
				return;
			}
			initializing = true;
			StartCoroutine(DoInitialize());
		}
		private IEnumerator DoInitialize()
		{
			var path = StreaminBundleFolder + MANIFEST_BUNDLE_NAME;
			var request = AssetBundle.LoadFromFileAsync(path);
			yield return request;
			// The manifest object inside the manifest bundle is stored under the fixed asset name
			// AssetBundleManifest.
			var bundleRequest = request.assetBundle.LoadAssetAsync("AssetBundleManifest");
			yield return bundleRequest;
			manifest = bundleRequest.asset as AssetBundleManifest;
			// Set only after manifest is assigned, so code that polls this flag finds the manifest
			// already in place.
			Initialized = true;
			RemoveUnusedCachedBundles();
		}
		private void RemoveUnusedCachedBundles()
		{
			var currentSources = CustomBuildSettings.Instance.bundlesSources.HashSet;
		}
		public bool IsBundleVarianted(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return false;
			}
			// Any dot counts: 'ui.hd' is varianted, and 'ui' is not.
			return name.Contains(".");
		}
		public void LoadBundle(string name)
		{
			StartCoroutine(LoadingBundleWithDeps(name));
		}
		private IEnumerator LoadingBundleWithDeps(string name)
		{
			// Checks once per frame until the manifest has been read, so loads requested during
			// startup wait instead of failing.
			while (!Initialized)
			{
				yield return null;
			}
			// Dependencies load one after another and before the bundle itself; those already
			// loaded under any variant are skipped.
			var deps = manifest.GetAllDependencies(name);
			for (var i = 0; i < deps.Length; i++)
			{
				var loadedBundle = GetLoadedBundle(deps[i]);
				if (loadedBundle == null)
				{
					yield return StartCoroutine(LoadingBundle(deps[i]));
				}
			}
			yield return StartCoroutine(LoadingBundle(name));
		}
		public static string GetVariantName(string name)
		{
			if (name == null)
			{
				return string.Empty;
			}
			// Example: 'ui.hd' gives 'hd', 'a.b.c' gives 'c' because only the last dot counts, and
			// a name with no dot gives an empty string.
			var index = name.LastIndexOf('.');
			if (index == -1)
			{
				return string.Empty;
			}
			return name.Substring(index + 1);
		}
		public string GetBundleCrc(string name)
		{
			return CustomBuildSettings.Instance.GetBundleCrc(name);
		}
		public int GetBundleSize(string name)
		{
			return CustomBuildSettings.Instance.GetBundleSize(name);
		}
		public static string StripVariantName(string name)
		{
			if (name == null)
			{
				return string.Empty;
			}
			// The counterpart of GetVariantName: 'ui.hd' gives 'ui', 'a.b.c' gives 'a.b', and a
			// name with no dot is returned unchanged.
			var index = name.LastIndexOf('.');
			if (index == -1)
			{
				return name;
			}
			return name.Substring(0, index);
		}
		private IEnumerator LoadingBundle(string name)
		{
			// A bundle already loaded under any variant satisfies the request, and BundleLoaded is
			// still raised for it.
			var loaded = GetLoadedBundle(name);
			if (loaded != null)
			{
				OnFinishedDownloading(loaded);
				yield break;
			}
			// Only a varianted name is rewritten to the active variant, so asking for 'ui.md'
			// while 'hd' is active first tries 'ui.hd'; a plain name is tried unchanged.
			var bestVariantName = StripVariantName(name);
			if (bestVariantName != name)
			{
				bestVariantName = bestVariantName + "." + ActiveVariant;
			}
			// This also succeeds for included bundles, because ExistsDownloadedBundle treats them
			// as present.
			if (ExistsDownloadedBundle(bestVariantName))
			{
				var loadBundle = new CoroutineWithData(this, DoLoadBundle(bestVariantName));
				yield return loadBundle.coroutine;
				var bundle = loadBundle.result as AssetBundle;
				OnFinishedDownloading(bundle);
				yield break;
			}
			// Fallback: the first included bundle with the same stripped name, whatever its
			// variant, for example 'ui.sd' when 'ui.hd' is neither included nor downloaded.
			var strippedName = StripVariantName(name);
			foreach (var included in CustomBuildSettings.Instance.includedBundles)
			{
				if (StripVariantName(included) == strippedName)
				{
					var loadBundle = new CoroutineWithData(this, DoLoadBundle(included));
					yield return loadBundle.coroutine;
					var bundle = loadBundle.result as AssetBundle;
					OnFinishedDownloading(bundle);
					yield break;
				}
			}
			// Nothing matched, and listeners still receive BundleLoaded with null.
			OnFinishedDownloading(null);
		}
		/// <summary>
		/// Names that DoLoadBundle is loading right now; a second request for the same name waits
		/// on this set instead of opening the file again.
		/// </summary>
		HashSet<string> loadingBundles = new HashSet<string>();
		private IEnumerator DoLoadBundle(string name)
		{
			if (loadingBundles.Contains(name))
			{
				// Waits one frame at a time and yields the bundle once it shows up in
				// loadedBundles, or null once the name has left loadingBundles and the bundle is
				// still not loaded.
				while (true)
				{
					var loaded = GetLoadedBundle(name);
					if (loaded == null)
					{
						if (!loadingBundles.Contains(name))
						{
							yield return null;
							yield break;
						}
						yield return null;
					}
					else
					{
						yield return loaded;
						yield break;
					}
				}
			}
			DebugConsole.Log("Loading bundle " + name);
			loadingBundles.Add(name);
			// An included bundle is read from streaming assets under its exact name; any other
			// name is read from the persistent folder.
			foreach (var included in CustomBuildSettings.Instance.includedBundles)
			{
				if (name == included)
				{
					var path = StreaminBundleFolder + name;
					DebugConsole.Log("Loading bundle " + name + " from path " + path);
					var request = AssetBundle.LoadFromFileAsync(path);
					yield return request;
					var loaded = GetLoadedBundle(name);
					if (loaded != null)
					{
						loadingBundles.Remove(name);
						yield return loaded;
					}
					yield return request.assetBundle;
					loadingBundles.Remove(name);
					yield break;
				}
			}
			// Downloaded files carry the bundle hash in their name, as in 'ui.hd_' followed by the
			// hash, so a changed hash points to a different file.
			var downloadedPath = PersistentBundleFolder + name + "_" + GetBundleHash(name);
			var downloadedRequest = AssetBundle.LoadFromFileAsync(downloadedPath);
			yield return downloadedRequest;
			var alreadyLoaded = GetLoadedBundle(name);
			if (alreadyLoaded != null)
			{
				DebugConsole.Log("Bundle loading failed :: bundle :: " + name, LogType.Error, false);
				loadingBundles.Remove(name);
				yield return alreadyLoaded;
			}
			yield return downloadedRequest.assetBundle;
			loadingBundles.Remove(name);
		}
		public string GetBundleHash(string name)
		{
			return CustomBuildSettings.Instance.GetBundleHash(name);
		}
		public string GetBundleUrl(string name)
		{
			// Joins the server URL and the bundle's source path from the build settings with a
			// slash.
			var url = CustomBuildSettings.Instance.assetBundleServerUrl + "/" + CustomBuildSettings.Instance.GetBundleSource(name);
			return url;
		}
		public bool ExistsDownloadedBundle(string name)
		{
			// Included bundles count as present without any check of a file.
			foreach (var included in CustomBuildSettings.Instance.includedBundles)
			{
				if (name == included)
				{
					return true;
				}
			}
			var path = PersistentBundleFolder + name + "_" + GetBundleHash(name);
			if (File.Exists(path))
			{
				// The CRC is checked once per bundle name, and after it passes the flag skips
				// rehashing; a mismatch returns false without setting the flag, so the next call
				// hashes the file again.
				if (!PlayerPrefs.HasKey(BUNDLE_VERIFIED_PREFS_KEY + name))
				{
					var fs = new FileStream(path, FileMode.Open, FileAccess.Read);
					var crc = new Crc32();
					var hash = crc.ComputeHash(fs);
					fs.Close();
					fs.Dispose();
					// Compares the expected CRC from the build settings with the computed hash
					// written as hex text.
					if (GetBundleCrc(name) != StringTools.ByteToHex(hash))
					{
						return false;
					}
					PlayerPrefs.SetInt(BUNDLE_VERIFIED_PREFS_KEY + name, 1);
				}
				return true;
			}
			else
			{
				// With the file gone, the flag is cleared so that the next downloaded file goes
				// through a fresh CRC check.
				PlayerPrefs.DeleteKey(BUNDLE_VERIFIED_PREFS_KEY + name);
				return false;
			}
		}
		private void OnFinishedDownloading(AssetBundle assetBundle)
		{
			// Adds a bundle only if no tracked bundle has the same stripped name, so a second
			// variant of a bundle that is already loaded is not added.
			if (assetBundle != null && GetLoadedBundle(assetBundle.name) == null)
			{
				DebugConsole.Log("Added bundle: " + assetBundle.name + " to loaded");
				loadedBundles.Add(assetBundle);
				DontDestroyOnLoad(assetBundle);
			}
			if (BundleLoaded != null)
			{
				BundleLoaded(assetBundle);
			}
		}
		/// <summary>
		/// Unlike GetLoadedBundle, this can load an included bundle synchronously as a side effect,
		/// through GetBundle.
		/// </summary>
		public bool IsBundleLoaded(string bundleName)
		{
			var bundle = GetBundle(bundleName);
			return bundle != null;
		}
		public AssetBundle GetLoadedBundle(string bundleName)
		{
			// Matching ignores variants, so a request for 'ui.md' returns a loaded 'ui.hd'.
			var name = StripVariantName(bundleName);
			foreach (var assetBundle in loadedBundles)
			{
				if (assetBundle == null)
				{
					continue;
				}
				if (StripVariantName(assetBundle.name) == name)
				{
					return assetBundle;
				}
			}
			return null;
		}
		/// <summary>
		/// Synchronous lookup that returns a tracked bundle or loads an included bundle from
		/// streaming assets by its exact name; it does not load downloaded bundles and does not
		/// raise BundleLoaded.
		/// </summary>
		internal AssetBundle GetBundle(string bundleName)
		{
			var loaded = GetLoadedBundle(bundleName);
			if (loaded != null)
			{
				return loaded;
			}
			foreach (var included in CustomBuildSettings.Instance.includedBundles)
			{
				if (bundleName == included)
				{
					var path = StreaminBundleFolder + bundleName;
					var bundle = AssetBundle.LoadFromFile(path);
					var alreadyLoaded = GetLoadedBundle(bundleName);
					if (alreadyLoaded != null)
					{
						return alreadyLoaded;
					}
					if (bundle == null)
					{
						return bundle;
					}	
					DebugConsole.Log("Added included bundle to loaded: " + bundle.name, LogType.Error, false);
					loadedBundles.Add(bundle);
					return bundle;
				}
			}
			return null;
		}
		/// <summary>
		/// The last value it yields is the bundle, or null when loading found nothing.
		/// </summary>
		private IEnumerator GetBundleAsync(string bundleName)
		{
			var loaded = GetLoadedBundle(bundleName);
			if (loaded != null)
			{
				yield return loaded;
				yield break;
			}
			yield return StartCoroutine(LoadingBundleWithDeps(bundleName));
			yield return GetLoadedBundle(bundleName);
		}
		public UnityEngine.Object LoadAssetFromBundle(string bundleName, string assetPath, Type assetType = null)
		{
			var bundle = GetBundle(bundleName);
			if (bundle == null)
			{
				return null;
			}
			string assetName;
			// Asset names in a varianted bundle carry the variant as a suffix, so the requested
			// variant is swapped for the loaded one: asking for 'icon_md.png' in 'ui.md' while
			// 'ui.hd' is loaded loads 'icon_hd.png'.
			if (IsBundleVarianted(bundle.name))
			{
				assetName = assetPath.Replace("_" + GetVariantName(bundleName),
					"_" + GetVariantName(bundle.name));
			}
			else
			{
				assetName = assetPath;
			}

			if (assetType == null)
			{
				return bundle.LoadAsset(assetName);
			}
			else
			{
				return bundle.LoadAsset(assetName, assetType);
			}
		}
		public UnityEngine.Object LoadAssetFromBundle(PathAndBundleNamePair pathAndBundlePair)
		{
			return LoadAssetFromBundle(pathAndBundlePair.assetBundleName, pathAndBundlePair.fullPath);
		}
		/// <summary>
		/// Unlike the synchronous overload, this does not rewrite the variant suffix in assetPath.
		/// </summary>
		public IEnumerator LoadAssetFromBundleAsync(string bundleName, string assetPath)
		{
			var loadBundle = new CoroutineWithData(this, GetBundleAsync(bundleName));
			yield return loadBundle.coroutine;
			var bundle = loadBundle.result as AssetBundle;
			if (bundle == null)
			{
				yield return null;
				yield break;
			}
			var request = bundle.LoadAssetAsync(assetPath);
			yield return request;
			yield return request.asset;
			yield break;
		}
		public IEnumerator LoadAssetFromBundleAsync(PathAndBundleNamePair pathAndBundlePair)
		{
			yield return LoadAssetFromBundleAsync(pathAndBundlePair.assetBundleName, pathAndBundlePair.fullPath);
		}
		public IEnumerator LoadResourceAsync(string name)
		{
			// When resources are not read from bundles, the extension is cut at the last dot; the
			// name must contain a dot, because Substring throws for a length of -1.
			if (!CustomBuildSettings.Instance.resourcesFromAssetBundles)
			{
				var pos = name.LastIndexOf('.');
				var request = Resources.LoadAsync(name.Substring(0, pos));
				yield return request;
				yield return request.asset;
				yield break;
			}
			{
				var loadBundle = new CoroutineWithData(this, GetBundleAsync(RESOURCE_BUNDLE_NAME));
				yield return loadBundle.coroutine;
				var bundle = loadBundle.result as AssetBundle;
				if (bundle == null)
				{
					yield return null;
					yield break;
				}
				// Inside the resource bundle, assets keep their project path, so 'ui/icon.png' is
				// loaded as Assets/_Project/Res/ui/icon.png.
				var request = bundle.LoadAssetAsync(RESOURCE_FOLDER_PATH + "/" + name);
				yield return request;
				yield return request.asset;
			}
			yield break;
		}
		public UnityEngine.Object LoadResource(string name)
		{
			if (!CustomBuildSettings.Instance.resourcesFromAssetBundles)
			{
				// Path.ChangeExtension with null removes the extension, turning 'ui/icon.png' into
				// 'ui/icon'; unlike the async version, this also works for a name without a dot.
				return Resources.Load(Path.ChangeExtension(name, null));
			}
			var bundle = GetBundle(RESOURCE_BUNDLE_NAME);
			if (bundle == null)
			{
				// Falls back to Resources when the resource bundle is not included or fails to
				// load.
				return Resources.Load(Path.ChangeExtension(name, null));
			}
			return bundle.LoadAsset(RESOURCE_FOLDER_PATH + "/" + name);
		}
		public static IEnumerator LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive = false)
		{
			if (!CustomBuildSettings.Instance.scenesFromAssetBundles)
			{
				yield return SceneManager.LoadSceneAsync(levelName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
				yield break;
			}
			// The order matters: unloading comes first, so the swaps only see immortal bundles;
			// then the swaps are applied, and then the scene bundle and its dependencies are
			// loaded.
			Singleton<CommonAssetBundleManager>.Instance.UnloadUnusedBundles();
			Singleton<CommonAssetBundleManager>.Instance.ProcessSwapOperations();
			var loadBundle = new CoroutineWithData(Singleton<CommonAssetBundleManager>.Instance, Singleton<CommonAssetBundleManager>.Instance.GetBundleAsync(assetBundleName));
			yield return loadBundle.coroutine;
			DebugConsole.Log("Bundles before scene load:");
			foreach (var assetBundle in Singleton<CommonAssetBundleManager>.Instance.loadedBundles)
			{
				if (assetBundle == null)
				{
					continue;
				}
				DebugConsole.Log(assetBundle.name);
			}
			yield return SceneManager.LoadSceneAsync(levelName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
		}
		public void AddSwapOperation(AssetBundleSwapOperation op)
		{
			swapOperations.Add(op);
		}
		private void ProcessSwapOperations()
		{
			foreach (var swapOp in swapOperations)
			{
				// Each queued operation replaces every loaded bundle that has the same stripped
				// name with the downloaded file for the operation's exact name.
				var assetName = StripVariantName(swapOp.bundleName);
				for (var i = 0; i < loadedBundles.Count; i++)
				{
					var assetBundle = loadedBundles[i];
					if (assetBundle == null)
					{
						continue;
					}
					if (StripVariantName(assetBundle.name) == assetName)
					{
						var name = assetBundle.name;
						// Unload(false) releases the bundle's data but keeps objects already
						// loaded from it alive.
						assetBundle.Unload(false);
						var bundle = AssetBundle.LoadFromFile(PersistentBundleFolder + swapOp.bundleName + "_" + GetBundleHash(swapOp.bundleName));
						if (bundle == null)
						{
							DebugConsole.Log(new Exception(String.Format("Swap operation :: Failed to load assetBundle on path {0}", PersistentBundleFolder + swapOp.bundleName + "_" + GetBundleHash(swapOp.bundleName))), false, null, LogType.Exception);
							break;
						}
						DebugConsole.Log("CABManger :: GetBundle :: loaded[i] = " + name + " :: bundle = " + bundle.name, LogType.Log, false);
						// The bundle is replaced in place, so the positions of the other list
						// entries stay the same.
						loadedBundles[i] = bundle;
					}
				}
			}
			swapOperations.Clear();
		}
		/// <summary>
		/// Every bundle that is not immortal is unloaded with Unload(true), which also destroys
		/// assets loaded from it, and null entries are dropped from the new list.
		/// </summary>
		private void UnloadUnusedBundles()
		{
			var newBundles = new List<AssetBundle>();
			foreach (var assetBundle in loadedBundles)
			{
				if(assetBundle == null)
				{
					continue;
				}
				var name = StripVariantName(assetBundle.name);
				bool isImmortal = false;
				for (int i = 0; i < immortalBundles.Length; ++i)
				{
					if (StripVariantName(immortalBundles[i]) == name)
					{
						isImmortal = true;
						break;
					}
				}
				if (isImmortal)
				{
					newBundles.Add(assetBundle);
				}
				else
				{
					DebugConsole.Log("Unloading bundle: " + assetBundle.name);
					assetBundle.Unload(true);
				}
				
			}
			loadedBundles = newBundles;
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// Загружает ассет из статических данных
		/// </summary>
		/// <param name="pathToAsset">Путь к ассету в ассетбандле по бандлу, в котором он находится</param>
		/// <returns>Юнити - объект с объектом нужного типа внутри</returns>
		public static T LoadAssetFromBundleStatic<T>(PathAndBundleNamePair pathToAsset)
			where T : UnityEngine.Object
		{
			// A null pair returns null, and the cast also returns null when the loaded object is
			// not a T.
			if (pathToAsset == null)
			{
				return null;
			}

			return Singleton<CommonAssetBundleManager>.Instance.LoadAssetFromBundle(pathToAsset.assetBundleName, pathToAsset.fullPath, typeof(T)) as T;
		}
	}
	/// <summary>
	/// Chooses the quality variant on the first read of ChosenVariant and caches it; the setter can
	/// override the cached choice.
	/// </summary>
	public class AssetBundleChooser : Singleton<AssetBundleChooser>
	{
		public string forcedVariant;
		/// <summary>
		/// sizes, packs and memory are parallel arrays read by the same index, so sizes and memory
		/// need at least as many entries as packs.
		/// </summary>
		[SerializeField]
		private int[] sizes;
		[SerializeField]
		private string[] packs;
		[Header("Количество памяти (Мб)")]
		[SerializeField]
		private int[] memory;
		
		private string chosenVariant;

		public string ChosenVariant {
			get
			{
				if (chosenVariant == null)
				{
					chosenVariant = Choose();
				}
				return chosenVariant;
			}
			set {
				chosenVariant = value;
			}
		}
		
		private string Choose()
		{
			if (!string.IsNullOrEmpty(forcedVariant))
			{
				return forcedVariant;
			}
			// A device with more than 1200 MB gets 'hd' before the tablet and screen checks run.
			if (SystemInfo.systemMemorySize > 1200)
			{
				return "hd";
			}
			if (IsTablet())
			{
				// This is reached only with 1200 MB or less, so a tablet gets 'md' below 1200 MB
				// and 'hd' at exactly 1200 MB.
				return SystemInfo.systemMemorySize < 1200 ? "md" : "hd";
			}
			string result = null;
			// Later entries win: with packs sd then md and both thresholds met, the result is md;
			// if no entry matches, the result is null and Choose runs again on the next read.
			for (var i = 0; i < packs.Length; ++i)
			{
				// A pack matches when either side of the screen reaches its size and the device
				// memory reaches its threshold.
				if (Screen.width >= sizes[i] || Screen.height >= sizes[i])
				{
					if (SystemInfo.systemMemorySize >= memory[i])
					{
						result = packs[i];
					}
				}
			}
			return result;
		}
		private bool IsTablet()
		{
			// Dividing pixels by dots per inch gives inches, and comparing the squared diagonal
			// with 30.25, which is 5.5 squared, avoids a square root.
			var width = Screen.width / Screen.dpi;
			var height = Screen.height / Screen.dpi;
			var sqrDiagonal = (height * height) + (width * width);
			return sqrDiagonal > 30.25f; //5.5
		}
	}
}
