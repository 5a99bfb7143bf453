/*
 * Default factory: instantiates the prefab at the scene root, subscribes to its Destroyed event
 * and hands the loader to the callback synchronously. When the loader raises Destroyed, the
 * handler unsubscribes and destroys the loader's GameObject.
 */
using System;
using UnityEngine;

namespace SceneLoader
{
    public class SceneLoaderFactory : MonoBehaviour
    {
        public SceneLoader sceneLoaderPrefab;

        public virtual void CreateSceneLoader(string sceneName, Action<SceneLoader> callback)
        {
            SceneLoader sceneLoader = (SceneLoader)Instantiate(sceneLoaderPrefab);
            sceneLoader.Destroyed += OnDestroyed;

            callback(sceneLoader);
        }

        protected virtual void OnDestroyed(SceneLoader sender)
        {
            sender.Destroyed -= OnDestroyed;
            Destroy(sender.gameObject);
        }
    }
}
