/*
 * Registers itself at Awake so BlockExplosionView can find it and reparent explosions under it.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;

public class ExplosionsStorageParent : MonoBehaviour
{
    private void Awake()
    {
        SceneComponentProvider.RegisterComponent(typeof(ExplosionsStorageParent), this);
    }
}
