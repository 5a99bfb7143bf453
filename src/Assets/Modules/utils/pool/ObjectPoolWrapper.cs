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

        /// <summary>
        /// Creates the pool lazily, so a call that arrives before Start still gets a pool; Start
        /// then leaves it as is.
        /// </summary>
        public T getObject<T>(System.Object args = null) where T : IPoolableObject
        {
            if (pool == null)
                pool = createPool();
            T result = pool.getObject<T>(args);
            return result;
        }

        private void Start()
        {
            if (pool == null)
                pool = createPool();
        }

        IObjectPool createPool()
        {
            IObjectPool result = new BaseObjectPool(startPoolSize, factoryMethod);
            return result;
        }

        /// <summary>
        /// Loads the prefab from the configured bundle and clones it. Returns null when the asset
        /// is missing, and also when the clone has no PoolableMonoBehaviour.
        /// </summary>
        PoolableMonoBehaviour factoryMethod(System.Object args)
        {
            GameObject instanceReference = CommonAssetBundleManager.Instance.LoadAssetFromBundle(pathToFirstObjectInstanceNamePair.assetBundleName, pathToFirstObjectInstanceNamePair.fullPath) as GameObject;
            if (instanceReference == null)
                return null;
            GameObject instance = (GameObject)GameObject.Instantiate(instanceReference);
            PoolableMonoBehaviour result = instance.GetComponent<PoolableMonoBehaviour>();
            return result;
        }
    }
}
