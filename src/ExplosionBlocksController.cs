/*
 * Holds the scene's explosion object pools and finds them by name. Awake registers the controller
 * with SceneComponentProvider and maps each pool wrapper by its GameObject name. GetPoolByName
 * returns the matching pool, or null for an unknown name.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils.pool;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class ExplosionBlocksController : MonoBehaviour
{
	[SerializeField]
	private List<ObjectPoolWrapper> explosionPools;
	private Dictionary<String, ObjectPoolWrapper> explosionPoolsMap = new Dictionary<string, ObjectPoolWrapper>();

	void Awake()
	{
		SceneComponentProvider.RegisterComponent(typeof (ExplosionBlocksController), this);
		// Keys are the Unity object names of the serialized pools.
		for (int i = explosionPools.Count - 1; i >= 0; i--)
		{
			ObjectPoolWrapper poolWrapper = explosionPools[i];
			explosionPoolsMap.Add(poolWrapper.name, poolWrapper);
		}
	}

	public ObjectPoolWrapper GetPoolByName(String name)
	{
		ObjectPoolWrapper pool;
		// TryGetValue leaves pool null when the name is absent, so callers must handle null.
		explosionPoolsMap.TryGetValue(name, out pool);
		return pool;
	}
}
