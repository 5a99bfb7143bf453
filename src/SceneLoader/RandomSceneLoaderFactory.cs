/*
 * Factory that ignores the scene name and builds its loader from a background chosen by
 * BackgroundsList. When the loaders bundle is loaded, any listed background or the main loader may
 * be picked; otherwise only the main loader is. The prefab is loaded from its asset bundle,
 * instantiated under the overlay UI root and must carry a SceneLoader.
 */
using System;
using UnityEngine;
using AssetBundles;
using Assets.Modules.utils.singletone;
using UnityEngine.SceneManagement;
using Assets.modules.Toast;

namespace SceneLoader
{
    public class RandomSceneLoaderFactory : SceneLoaderFactory
    {
        /// <summary>
        /// Hides the inherited prefab field, since the prefab here comes from BackgroundsList.
        /// </summary>
        [Header("Здесь ничего прокидывать не надо")]
        new private SceneLoader sceneLoaderPrefab;
        private const string BUNDLE_NAME = "loaders";

        public override void CreateSceneLoader(string sceneName, Action<SceneLoader> callback)
        {
            PathAndBundleNamePair pair = BackgroundsList.Instance.GetRandomBackground(CommonAssetBundleManager.Instance.IsBundleLoaded(BUNDLE_NAME));
            GameObject go = CommonAssetBundleManager.Instance.LoadAssetFromBundle(pair.assetBundleName, pair.fullPath) as GameObject;

            var currentLoaderPrefab = Instantiate(go, Singleton<OverlayUIRootComponent>.Instance.transform);
            SceneLoader sceneLoader = currentLoaderPrefab.GetComponent<SceneLoader>();
            sceneLoader.transform.position -= new Vector3(0, 0, 2.5f);
            sceneLoader.Destroyed += OnDestroyed;

            callback(sceneLoader);
        }
    }
}
