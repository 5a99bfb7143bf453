/*
 * Keeps a static per-type list of reusable class instances: Despawn adds an instance, optionally
 * running a callback first, and Spawn removes and returns one, either the first that matches a
 * predicate or the most recently added, running an optional callback on it.
 */
using System;
using System.Collections.Generic;

namespace Lean
{
    public static class LeanClassPool<T>
        where T : class
    {
        static List<T> cache = new List<T>();
        public static T Spawn()
        {
            return Spawn(null, null);
        }

        public static T Spawn(Action<T> onSpawn)
        {
            return Spawn(null, onSpawn);
        }

        public static T Spawn(Predicate<T> match)
        {
            return Spawn(match, null);
        }

        public static T Spawn(Predicate<T> match, Action<T> onSpawn)
        {
            // Without a predicate the last cached item is taken, so reuse is last-in first-out; an
            // empty cache or no match gives -1, and Spawn returns null.
            var index = match != null ? cache.FindIndex(match) : cache.Count - 1;

            if (index >= 0)
            {
                var instance = cache[index];

                cache.RemoveAt(index);

                if (onSpawn != null)
                    onSpawn(instance);

                return instance;
            }

            return null;
        }

        public static void Despawn(T instance)
        {
            Despawn(instance, null);
        }

        public static void Despawn(T instance, Action<T> onDespawn)
        {
            // Null instances are ignored, so they are never stored and later handed out.
            if (instance != null)
            {
                if (onDespawn != null)
                    onDespawn(instance);

                cache.Add(instance);
            }
        }
    }
}
