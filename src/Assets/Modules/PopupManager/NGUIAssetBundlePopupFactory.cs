/*
 * Loads popup prefabs from asset bundles instead of Resources. It starts loading a configured set
 * of popups in Start, so later requests for those popups only wait. LoadAsset sends a name found
 * in the preload list to the cached result at its index. Any other name is loaded on demand
 * through the bundle manager, using the bundle and path that PopupsList gives for it.
 */
using UnityEngine;
using System.Collections;

using AssetBundles;
using Assets.Modules.utils.singletone;

namespace Assets.modules.PopupManager
{
	public class NGUIAssetBundlePopupFactory : NGUIPopupFactory
	{
		[SerializeField]
		// Загружать в первый кадр
		private string[] preloadedPopups;

		PopupsList popupsList;
    
		private IEnumerator[] loadingCoroutines;
		private object[] loadedPopups;
		private bool[] loadingFinished;

		protected override IEnumerator LoadAsset (string popupPrefabName)
		{
			bool shouldBePreloaded = false;
			int preloadIndex = -1; 
			// Matching is by exact name, and the first hit wins.
			for (int i = 0; i < preloadedPopups.Length; i++)
			{
				if (preloadedPopups[i] == popupPrefabName)
				{
					shouldBePreloaded = true;
					preloadIndex = i;
					break;
				} 
			}

			if (shouldBePreloaded) return WaitForLoadAndReturn(preloadIndex);
            
			return DoLoadAsset (popupPrefabName);			
		}

		private IEnumerator WaitForLoadAndReturn(int preloadIndex)
		{
			// The flag is set once that load has ended, whether or not it produced an object.
			while (!loadingFinished[preloadIndex]) {yield return null;}

			yield return loadedPopups[preloadIndex];
		}

		private IEnumerator DoLoadAsset (string popupPrefabName)
		{
			string path = popupsList.GetFullPath(popupPrefabName);
			string bundle = popupsList.GetBandle(popupPrefabName);

			// Requests the bundle, then polls once per frame until the manager reports it loaded,
			// and only then asks for the asset inside it.
			Singleton<CommonAssetBundleManager>.Instance.LoadBundle(bundle);
			while (Singleton<CommonAssetBundleManager>.Instance.GetLoadedBundle(bundle) == null)
			{
				yield return null;
			}

			IEnumerator assetLoading = Singleton<CommonAssetBundleManager>.Instance.LoadAssetFromBundleAsync(bundle, path);
			while (assetLoading.MoveNext())
			{
				yield return assetLoading.Current;
			}
        
		}

		void Awake()
		{
			popupsList = PopupsList.Instance;
		}

		void Start()
		{
            // The build settings list replaces the serialized one, and the three parallel arrays
            // are sized from it, so index i refers to the same popup in all of them.
            preloadedPopups = CustomBuildSettings.Instance.preloaderPopups;

            loadingCoroutines = new IEnumerator[preloadedPopups.Length];
            loadedPopups = new object[preloadedPopups.Length];
            loadingFinished = new bool[preloadedPopups.Length];

			for (int i = 0; i < preloadedPopups.Length; i++)
			{
				loadingCoroutines[i] = DoLoadAsset(preloadedPopups[i]);
				loadingFinished[i] = false;

				StartCoroutine(DoLoad(i)); 
			}
        
		}

		/// <summary>
		/// Steps the load by hand once per frame and keeps each value it yields, so when it ends
		/// loadedPopups[i] holds the last value the bundle load produced.
		/// </summary>
		IEnumerator DoLoad(int i)
		{
			while(loadingCoroutines[i].MoveNext())
			{
				loadedPopups[i] = loadingCoroutines[i].Current;
				yield return null; 
			} 

			loadingFinished[i] = true;
		}
	}
}
