using System;
using UnityEngine;

namespace Assets.Modules.utils.singletone
{
    /// <summary>
    /// The game-wide service registry. Services are registered under a type (usually the type
    /// callers ask for, or an interface of it) and live as long as the game, unless they are
    /// scene objects that get destroyed with their scene.
    ///
    /// GetProviderComponent(type) looks, in this order:
    /// 1. the entry registered under exactly that type;
    /// 2. the first registered entry (in registration order) that is of that type, so a service
    ///    registered as SocialClientSwitcher is found as ISocialNetworkService and one registered
    ///    under IUserProfileController as UserProfileController;
    /// 3. a component of that type on the provider's own object (the services the first scene
    ///    puts next to it, or that RegisterInSingleScope added);
    /// 4. a live component of that type among the loaded objects; it is registered under the type
    ///    from then on.
    /// Otherwise it returns null: it never makes a service, so a plain service that was
    /// unregistered (RegisterComponent(type, null)) or never registered reads as absent.
    /// A registered Unity object that has been destroyed counts as not registered.
    ///
    /// RegisterInSingleScope(type) is "get or make": it returns what GetProviderComponent finds,
    /// or adds a new component of that type to the provider's object (kept across scene loads)
    /// and registers it.
    /// </summary>
    public class ComponentProvider : Singleton<ComponentProvider>
    {
        private readonly TypeRegistry registry = new TypeRegistry();

        /// <summary>
        /// Registers component under type, replacing an earlier one; null removes the entry.
        /// </summary>
        public static void RegisterComponent(Type type, object component)
        {
            Instance.registry.Register(type, component);
        }

        public static object GetProviderComponent(Type type)
        {
            return Instance.Find(type);
        }

        public static object RegisterInSingleScope(Type type)
        {
            ComponentProvider provider = Instance;
            object component = provider.Find(type);
            if (component == null)
            {
                component = provider.gameObject.AddComponent(type);
                provider.registry.Register(type, component);
            }
            return component;
        }

        protected override void Awake()
        {
            base.Awake();
            DontDestroyOnLoad(transform.root.gameObject);
        }

        private object Find(Type type)
        {
            object component = registry.Find(type);
            if (component != null)
            {
                return component;
            }

            if (type.IsInterface || typeof(Component).IsAssignableFrom(type))
            {
                component = GetComponent(type);
            }
            if (component == null && typeof(Component).IsAssignableFrom(type))
            {
                component = FindObjectOfType(type);
            }
            if (component == null)
            {
                return null;
            }
            registry.Register(type, component);
            return component;
        }
    }
}
