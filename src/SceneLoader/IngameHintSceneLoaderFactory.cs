/*
 * Factory that uses a randomly chosen hint loader prefab for the in-game scene and the default
 * prefab for any other scene, parenting the instance under the overlay UI root.
 */
using System;
using AssetBundles;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SceneLoader
{
    public class IngameHintSceneLoaderFactory : SceneLoaderFactory
    {
        public string ingameSceneName;
        public SceneLoader[] ingameLoaderPrefabs;

        public override void CreateSceneLoader(string sceneName, Action<SceneLoader> callback)
        {
            var currentLoaderPrefab = (sceneName == ingameSceneName) ? GetRandomLoader() : sceneLoaderPrefab;
            SceneLoader sceneLoader = (SceneLoader)Instantiate(currentLoaderPrefab, Singleton<OverlayUIRootComponent>.Instance.transform);
            // Moves the loader 2.5 world units toward negative z after parenting.
            sceneLoader.transform.position -= new Vector3(0, 0, 2.5f);
            // The inherited OnDestroyed destroys the GameObject when the loader raises Destroyed.
            sceneLoader.Destroyed += OnDestroyed;
            callback(sceneLoader);
        }

        /// <summary>
        /// Splits [0, 1) into equal slices, one per prefab: with 4 prefabs each slice is 0.25, and
        /// a value of 0.6 selects index 2. id starts at the last index because Random.value can be
        /// exactly 1, or accumulated float error can leave a gap, and then no slice matches.
        /// </summary>
        protected virtual SceneLoader GetRandomLoader()
        {
            if (ingameLoaderPrefabs == null || ingameLoaderPrefabs.Length < 1)
            {
                Debug.LogError("ingameLoaderPrefabs is null or empty, using default");

                return sceneLoaderPrefab;
            }

            float prob = 1f / ingameLoaderPrefabs.Length;
            float currentValue = 0;
            float random = UnityEngine.Random.value;
            int id = ingameLoaderPrefabs.Length - 1;

            for (int i = 0; i < ingameLoaderPrefabs.Length; ++i)
            {
                if (random >= currentValue && random < (currentValue + prob))
                {
                    id = i;
                    break;
                }
                currentValue += prob;
            }

            return ingameLoaderPrefabs[id];
        }
    }
}
