/*
 * Every time the object is enabled, it waits delay seconds and then calls
 * Resources.UnloadUnusedAssets. It calls once if cooldown is zero or less, and otherwise again
 * after every cooldown seconds.
 */
using System.Collections;
using UnityEngine;

public class UnloadUnusedAssetsCaller : MonoBehaviour
{
    public float cooldown = 0;
    public float delay = 1f;

    void OnEnable()
    {
        StartCoroutine(unloadUnusedAssetsCoroutine(delay));
    }

    IEnumerator unloadUnusedAssetsCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);

        for(;;) {
            Resources.UnloadUnusedAssets();
            // cooldown is read on every pass, so setting it to zero or below stops the loop after
            // the next unload.
            if(cooldown <= 0)
                break;
            else
                yield return new WaitForSeconds(cooldown);
        }
    }
}
