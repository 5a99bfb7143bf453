// Stand-in for Lean Pool's LeanPool: Spawn gives a clone of a prefab, reusing one that was despawned before
// (kept inactive) or instantiating a new one; Despawn deactivates the clone and keeps it for the next Spawn.
// Clones hear OnSpawn and OnDespawn, as src/Lean's pooled components expect.
using System.Collections.Generic;
using UnityEngine;

namespace Lean
{
	public static class LeanPool
	{
		// Despawned clones by the prefab they came from, and the prefab of every clone handed out.
		private static readonly Dictionary<GameObject, Stack<GameObject>> despawned = new Dictionary<GameObject, Stack<GameObject>>();
		private static readonly Dictionary<GameObject, GameObject> prefabOfClone = new Dictionary<GameObject, GameObject>();

		public static T Spawn<T>(T prefab) where T : Component
		{
			GameObject clone = Spawn(prefab.gameObject);
			return clone.GetComponent<T>();
		}

		public static GameObject Spawn(GameObject prefab)
		{
			Stack<GameObject> free;
			GameObject clone = null;
			if (despawned.TryGetValue(prefab, out free))
			{
				// A kept clone that was destroyed meanwhile is skipped.
				while (free.Count > 0 && clone == null)
					clone = free.Pop();
			}
			if (clone == null)
			{
				clone = Object.Instantiate(prefab);
				prefabOfClone[clone] = prefab;
			}
			clone.SetActive(true);
			clone.BroadcastMessage("OnSpawn", SendMessageOptions.DontRequireReceiver);
			return clone;
		}

		public static void Despawn(Component clone)
		{
			if (clone != null)
				Despawn(clone.gameObject);
		}

		/// <summary>A clone this pool did not spawn is destroyed instead.</summary>
		public static void Despawn(GameObject clone)
		{
			if (clone == null)
				return;
			GameObject prefab;
			if (!prefabOfClone.TryGetValue(clone, out prefab))
			{
				Object.Destroy(clone);
				return;
			}
			clone.BroadcastMessage("OnDespawn", SendMessageOptions.DontRequireReceiver);
			clone.SetActive(false);
			Stack<GameObject> free;
			if (!despawned.TryGetValue(prefab, out free))
				despawned[prefab] = free = new Stack<GameObject>();
			if (!free.Contains(clone))
				free.Push(clone);
		}
	}
}
