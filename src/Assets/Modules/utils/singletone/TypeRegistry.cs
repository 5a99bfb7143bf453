using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace Assets.Modules.utils.singletone
{
    /// <summary>
    /// Objects registered under a type, as ComponentProvider and SceneComponentProvider keep them.
    /// Find(type) gives the entry registered under exactly that type, else the first registered
    /// entry (in registration order) that is of that type, else null. A registered Unity object
    /// that has been destroyed counts as not registered, and its entry is dropped when met.
    /// </summary>
    internal class TypeRegistry
    {
        private readonly Dictionary<Type, object> components = new Dictionary<Type, object>();
        private readonly List<Type> registrationOrder = new List<Type>();

        /// <summary>
        /// Registers component under type, replacing an earlier one; null removes the entry.
        /// </summary>
        public void Register(Type type, object component)
        {
            registrationOrder.Remove(type);
            if (component == null)
            {
                components.Remove(type);
                return;
            }
            components[type] = component;
            registrationOrder.Add(type);
        }

        public object Find(Type type)
        {
            object component;
            if (components.TryGetValue(type, out component))
            {
                if (IsAlive(component))
                {
                    return component;
                }
                Register(type, null);
            }

            foreach (Type registeredType in registrationOrder.ToArray())
            {
                component = components[registeredType];
                if (!IsAlive(component))
                {
                    Register(registeredType, null);
                    continue;
                }
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        public void Clear()
        {
            components.Clear();
            registrationOrder.Clear();
        }

        /// <summary>
        /// Drops the entries whose objects have been destroyed.
        /// </summary>
        public void DropDestroyed()
        {
            foreach (Type registeredType in registrationOrder.ToArray())
            {
                if (!IsAlive(components[registeredType]))
                {
                    Register(registeredType, null);
                }
            }
        }

        /// <summary>
        /// False for a Unity object that has been destroyed.
        /// </summary>
        private static bool IsAlive(object component)
        {
            Object unityObject = component as Object;
            return ReferenceEquals(unityObject, null) || unityObject != null;
        }
    }
}
