/*
 * Serves pooled objects from a BaseObjectPool that is created lazily, in Start or on the first
 * getObject call, whichever comes first. Each new object comes from factoryMethod, which loads the
 * prefab named by pathToFirstObjectInstanceNamePair from an asset bundle and instantiates it.
 */
using System;
using AssetBundles;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Assets.modules.utils.pool
{
    public class ObjectPoolWrapper : MonoBehaviour, IObjectPool
    {
        public PathAndBundleNamePair pathToFirstObjectInstanceNamePair;
        public int startPoolSize;

        IObjectPool pool;

        public T getObject<T>(System.Object args = null) where T : IPoolableObject
        {
            if (pool == null)
                pool = createPool();
            return pool.getObject<T>(args);
        }

        private void Start()
        {
            if (pool == null)
                pool = createPool();
        }

        IObjectPool createPool()
        {
            return new BaseObjectPool(startPoolSize, factoryMethod);
        }

        PoolableMonoBehaviour factoryMethod(System.Object args)
        {
            GameObject instanceReference = CommonAssetBundleManager.Instance.LoadAssetFromBundle(pathToFirstObjectInstanceNamePair.assetBundleName, pathToFirstObjectInstanceNamePair.fullPath) as GameObject;
            // A missing asset, or an instance without a PoolableMonoBehaviour, gives the pool
            // null.
            if (instanceReference == null)
                return null;
            GameObject instance = GameObject.Instantiate(instanceReference);
            return instance.GetComponent<PoolableMonoBehaviour>();
        }
    }
}
