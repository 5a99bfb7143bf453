/*
 * Serializable handle to an asset addressed by bundle name and path, loaded through
 * CommonAssetBundleManager. The Asset getter loads synchronously on first access unless an async
 * load is running, and setting PathToAsset reloads at once. Both async entry points run one shared
 * coroutine on a different CoroutineRunner instance. An isAsyncLoading flag guards that coroutine,
 * and it raises AssetLoaded when the result arrives.
 */
using System;
using AssetBundles;
using Assets.Modules.utils;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class AssetReference
{
    /// <summary>
    /// Raised only by the async load, never by LoadAsset.
    /// </summary>
    public event Action<AssetReference> AssetLoaded;

    /// <summary>
    /// Not serialized, so it is null after deserialization and is refilled on access.
    /// </summary>
    [NonSerialized]
    private Object asset;
    [SerializeField]
    private PathAndBundleNamePair pathToAsset = new PathAndBundleNamePair();

    public Object Asset
    {
        get
        {
            // While an async load is in flight this returns null instead of starting a blocking
            // load.
            if (asset == null && !isAsyncLoading)
            {
                LoadAsset();
            }
            return asset;
        }
    }

    public PathAndBundleNamePair PathToAsset
    {
        get{ return pathToAsset; }
        set
        {
            pathToAsset = value;
            LoadAsset();
        }
    }

    public bool RequiredBundleExists
    {
        get
        {
            return Assets.Modules.utils.singletone.Singleton<CommonAssetBundleManager>.Instance.ExistsDownloadedBundle(pathToAsset.assetBundleName);
        }
    }

    public AssetReference(Object asset = null)
    {
        this.asset = asset;
    }

    [NonSerialized]
    private bool isAsyncLoading;

    private System.Collections.IEnumerator AsyncLoadingCoroutine()
    {
        // A second start while loading ends at once; listeners are notified by the run already in
        // progress.
        if (isAsyncLoading)
        {
            yield break;
        }
        
        isAsyncLoading = true;
        CoroutineWithData loadingCoroutine = new CoroutineWithData(CoroutineRunner.Instance, Assets.Modules.utils.singletone.Singleton<CommonAssetBundleManager>.Instance.LoadAssetFromBundleAsync(pathToAsset));
        yield return loadingCoroutine.coroutine;
        // A result that is not a UnityEngine.Object becomes null.
        asset = loadingCoroutine.result as Object;
        isAsyncLoading = false;

        if (AssetLoaded != null)
        {
            AssetLoaded(this);
        }
    }

    public void LoadAsset()
    {
        asset = CommonAssetBundleManager.LoadAssetFromBundleStatic<Object>(pathToAsset);
    }
    
    public void LoadAssetAsync()
    {
        CoroutineRunner.Instance.RunCoroutine(AsyncLoadingCoroutine());
    }

    /// <summary>
    /// Same load as LoadAssetAsync, run on the ImmortalInstance runner instead.
    /// </summary>
    public void LoadAssetAsyncForImmortal()
    {
        CoroutineRunner.ImmortalInstance.RunCoroutine(AsyncLoadingCoroutine());
    }
}
