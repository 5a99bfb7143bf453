/*
 * Factory that loads its loader prefab asynchronously from Resources by name, so the callback
 * arrives on a later frame. It frees unused assets after the loader is destroyed.
 */
using System;
using System.Collections;
using UnityEngine;

namespace SceneLoader
{
    public class ResourceSceneLoaderFactory : SceneLoaderFactory
    {
        [SerializeField] private string sceneLoaderPrefabName;

        public override void CreateSceneLoader(string sceneName, Action<SceneLoader> callback)
        {
            StartCoroutine(LoadSceneLoader(callback));
        }

        IEnumerator LoadSceneLoader(Action<SceneLoader> sceneLoaderCreatedCallBack)
        {
            ResourceRequest loadingRequest = Resources.LoadAsync(sceneLoaderPrefabName);

            yield return loadingRequest;

            // The named resource must be a GameObject prefab holding a SceneLoader.
            var sceneLoaderGo = (GameObject)Instantiate(loadingRequest.asset);
            SceneLoader sceneLoader = sceneLoaderGo.GetComponent<SceneLoader>();
            sceneLoader.Destroyed += OnDestroyed;

            sceneLoaderCreatedCallBack(sceneLoader);
        }

        /// <summary>
        /// Unity completes object destruction at the end of the frame, so the unload waits one
        /// frame for the instance to be gone before the prefab asset can be released.
        /// </summary>
        protected override void OnDestroyed(SceneLoader sender)
        {
            sender.Destroyed -= OnDestroyed;
            Destroy(sender.gameObject);

            StartCoroutine(ReleaseResource());
        }

        IEnumerator ReleaseResource()
        {
            yield return null;
            Resources.UnloadUnusedAssets();
        }
    }
}
