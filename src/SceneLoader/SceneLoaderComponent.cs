/*
 * Base class for behaviours on a SceneLoader object. Awake subscribes three virtual hooks to the
 * loader's Inited, SceneLoadingBegan and SceneLoadingCompleted events, and subclasses override the
 * hooks. A subclass that overrides Awake must call base.Awake, or its hooks never fire.
 */
using UnityEngine;

namespace SceneLoader
{
    [RequireComponent(typeof(SceneLoader))]
    public class SceneLoaderComponent : MonoBehaviour
    {
        protected SceneLoader sceneLoader { get; private set; }

        protected virtual void Awake()
        {
            sceneLoader = GetComponent<SceneLoader>();

            sceneLoader.Inited += OnInited;
            sceneLoader.SceneLoadingBegan += OnSceneLoadingBegan;
            sceneLoader.SceneLoadingCompleted += OnSceneLoadingCompleted;
        }

        protected virtual void OnInited(SceneLoader sender)
        {
        }

        protected virtual void OnSceneLoadingBegan(SceneLoader sender)
        {
        }

        protected virtual void OnSceneLoadingCompleted(SceneLoader sender)
        {
        }
    }
}
