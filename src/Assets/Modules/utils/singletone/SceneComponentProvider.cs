using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Assets.Modules.utils.singletone
{
    /// <summary>
    /// The registry of the current scene's components (grid, cycle controller, factories,
    /// cameras...). Scene objects register themselves from Awake/Start.
    ///
    /// GetComponent(type) looks, in this order: the entry registered under exactly that type; the
    /// first registered entry (in registration order) that is of that type, so a registered
    /// BaseInGameCycleController answers for ShuffleInGameCycleController; a live component of
    /// that type among the loaded objects, which is then kept under that type. Otherwise null;
    /// nothing is ever made here.
    ///
    /// The entries belong to one scene: NotifyOnSceneUnloading, called by the game before it
    /// loads another scene, drops them all, and when a scene unloads the entries whose objects
    /// went with it are dropped. A destroyed entry is never returned.
    /// </summary>
    public static class SceneComponentProvider
    {
        private static readonly TypeRegistry registry = new TypeRegistry();

        /// <summary>
        /// Registers component under type, replacing an earlier one; null removes the entry.
        /// </summary>
        public static void RegisterComponent(Type type, object component)
        {
            ListenToSceneUnloads();
            registry.Register(type, component);
        }

        public static object GetComponent(Type type)
        {
            ListenToSceneUnloads();
            object component = registry.Find(type);
            if (component != null)
            {
                return component;
            }

            if (!typeof(Component).IsAssignableFrom(type))
            {
                return null;
            }
            component = Object.FindObjectOfType(type);
            if (component == null)
            {
                return null;
            }
            RegisterComponent(type, component);
            return component;
        }

        /// <summary>
        /// Drops every entry: the scene that registered them is about to go.
        /// </summary>
        public static void NotifyOnSceneUnloading()
        {
            registry.Clear();
        }

        /// <summary>
        /// Subscribes once; removing first keeps a single subscription even when the scene
        /// manager's listeners were cleared in between.
        /// </summary>
        private static void ListenToSceneUnloads()
        {
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
        }

        private static void OnSceneUnloaded(Scene scene)
        {
            registry.DropDestroyed();
        }
    }
}
