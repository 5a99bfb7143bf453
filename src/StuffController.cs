/*
 * Exposes the scene's StuffController through a lazily cached FindObjectOfType lookup, repeated
 * when the cache is null or destroyed.
 */
using UnityEngine;

public class StuffController : MonoBehaviour
{
    private static StuffController instance;

    public static StuffController Instance
    {
        get
        {
            if (!(bool)instance)
            {
                instance = FindObjectOfType<StuffController>();
            }

            return instance;
        }
    }
}
