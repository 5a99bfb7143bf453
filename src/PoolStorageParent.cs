/*
 * Registers itself on Awake as the scene's parent for released pooled objects.
 */
using UnityEngine;
using Assets.Modules.utils.singletone;

public class PoolStorageParent : MonoBehaviour
{
    void Awake()
    {
        SceneComponentProvider.RegisterComponent(typeof(PoolStorageParent), this);
    }
}
