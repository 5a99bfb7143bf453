/*
 * Plays a random spark animation at random intervals while the object is enabled. A turn is
 * skipped whenever a dialogue or any popup is open.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SparkController : MonoBehaviour
{
    [SerializeField]
    int minSeconds;
    [SerializeField]
    int maxSeconds;

    [SerializeField]
    private List<AnimationClip> sparkAnimations;
    [SerializeField]
    private Animator sparkAnimator;

    private int currentAnim;


    void OnEnable()
    {
        StartCoroutine(SparkActive());
    }



    /// <summary>
    /// Waits one frame, then loops until the coroutine stops. The integer Random.Range excludes
    /// maxSeconds, so each wait is a whole number of seconds from minSeconds to maxSeconds − 1. A
    /// skipped turn simply waits again.
    /// </summary>
    IEnumerator SparkActive()
    {
        yield return null;
        while (true)
        {
            int time = UnityEngine.Random.Range(minSeconds, maxSeconds);
            yield return new WaitForSeconds(time);

            currentAnim = UnityEngine.Random.Range(0, sparkAnimations.Count);

            if (DialogueManager.Instance.IsConversationActive || Singleton<PopupManager>.Instance.popupCount != 0)
                continue;

            sparkAnimator.Play(sparkAnimations[currentAnim].name, -1);
        }
    }

}
