/*
 * Fires the attached bark trigger forever, waiting a random time between minDelta and maxDelta
 * seconds before each bark.
 */
using UnityEngine;
using System.Collections;
using PixelCrushers.DialogueSystem;

public class RandomBarker : MonoBehaviour {

    public BarkTrigger trigger;

    public float minDelta = 5f;
    public float maxDelta = 10f;

    IEnumerator Start()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(minDelta, maxDelta));
            trigger.OnUse();
        }
    }

}
