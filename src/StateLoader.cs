/*
 * Singleton that puts prefab instances under a parent and destroys given objects.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;

public class StateLoader : Singleton<StateLoader>
{
    /// <summary>
    /// Создать на сцене обьект из префаба
    /// </summary>
    public GameObject InstantiateState(GameObject prefab, Transform parent)
    {
        GameObject loadedPrefab = Object.Instantiate(prefab);

        Vector3 position = loadedPrefab.transform.position;

        loadedPrefab.transform.parent = parent;
        // The prefab's own root position is reapplied as a local offset from the parent.
        loadedPrefab.transform.localPosition = position;

        return loadedPrefab;
    }

    public void DestroyAndUnload(GameObject go)
    {
        Object.Destroy(go);
    }
}
