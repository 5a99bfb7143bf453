/*
 * Replaces a placeholder object with one loaded from an asset bundle. On Start it asks the shared
 * CommonAssetBundleManager to load the named bundle and waits for the BundleLoaded event. It then
 * loads the asset at objectPath asynchronously, instantiates it under this object's parent and
 * destroys the placeholder. OnObjectLoadedAndApplyed fires once the object is applied and when the
 * asset is missing; it also fires before loading when the bundle is not yet downloaded.
 * Registration with the target happens in Awake, so it comes before Start.
 */
using System;
using System.Collections;
using AssetBundles;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using UnityEngine;

namespace AssetBundles
{
	public class ObjectFromAssetBundle : MonoBehaviour
	{
		[SerializeField] private string bundleName;
		[SerializeField] private string objectPath;
		[SerializeField] private IsoFieldController registrationTarget;
	
		[SerializeField] private GameObject prefabToLoad;
		[SerializeField] private GameObject loadedObject;
	
		public Action<ObjectFromAssetBundle> OnObjectLoadedAndApplyed;

		private void Awake()
		{
			if(registrationTarget != null)
				registrationTarget.RegisterObjectFromBundle(this);
		}

		private void Start()
		{
			LoadFromBundle();
		}

		private void LoadFromBundle()
		{
			if (CommonAssetBundleManager.Instance.ExistsDownloadedBundle(bundleName))
			{
				CommonAssetBundleManager.Instance.BundleLoaded += OnBundleLoaded;
				CommonAssetBundleManager.Instance.LoadBundle(bundleName);
			}
			else
			{
				OnObjectLoadedAndApplyed?.Invoke(this);
				CommonAssetBundleManager.Instance.BundleLoaded += OnBundleLoaded;
				CommonAssetBundleManager.Instance.LoadBundle(bundleName);
			}
		}

		private void OnBundleLoaded(AssetBundle bundle)
		{
			// BundleLoaded is raised for every bundle, so events for other bundles are ignored and
			// the subscription stays until the matching bundle arrives.
			if (bundle == null || bundle.name != bundleName) return;

			CommonAssetBundleManager.Instance.BundleLoaded -= OnBundleLoaded;
		
			// Unity's overloaded == is true for a destroyed component, so no coroutine is started
			// on a placeholder that is already gone.
			if (this == null) return;
		
			StartCoroutine(LoadAndApply(bundle));
		}

		private IEnumerator LoadAndApply(AssetBundle bundle)
		{
			var request = bundle.LoadAssetAsync(objectPath);
			yield return request;

			if (request.asset == null)
			{
				DebugConsole.Log($"Failed to load {objectPath} from {bundleName}", LogType.Error, false);
				OnObjectLoadedAndApplyed?.Invoke(this);
				yield break;
			}

			var newObject = Instantiate(request.asset);
		
			if (newObject is GameObject go)
			{
				go.transform.parent = transform.parent;
				OnObjectLoadedAndApplyed?.Invoke(this);
				// The placeholder removes itself only after its replacement has been parented and
				// listeners notified.
				Destroy(gameObject);
			}
			else
			{
				// For a non-GameObject asset the instance stays unparented, the callback is not
				// invoked and the placeholder is kept.
				DebugConsole.Log($"Unknown object {objectPath} in bundle {bundleName}", LogType.Warning, true);
			}
		}

		private void OnDestroy()
		{
			registrationTarget = null;
		
			// Unsubscribing here covers a placeholder destroyed before its bundle ever arrived.
			if(CommonAssetBundleManager.Instance != null)
				CommonAssetBundleManager.Instance.BundleLoaded -= OnBundleLoaded;
		}
	}
}
