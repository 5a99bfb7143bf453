/*
 * Cycles a highlight across the boost controllers. After delay seconds it highlights one random
 * active, unused boost for that effect's duration, then waits again. A single timer serves both
 * phases, and each handler unsubscribes itself when it fires. Using the highlighted boost hides
 * its highlight at once, and any usage change while the timer is idle restarts the delay.
 */
using Assets.modules.utils.timer;
using Assets.scripts.inGame;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PreingameBoostHighlighter: MonoBehaviour
{
    public PreingameBoostController[] boostControllers;
    public float delay = 2f;

    private List<int> randomIndexes;
    /// <summary>
    /// Index of the boost highlighted last, or -1. It is left out of the next draw, so the same
    /// boost is not picked twice in a row.
    /// </summary>
    private int lastUsedIndex;
    private ITimer timer;

    private void Start()
    {
        for(int i = 0; i < boostControllers.Length; i++)
        {
            boostControllers[i].BoostUsageChanged += OnBoostUsageChanged;
        }
        randomIndexes = new List<int>(boostControllers.Length);
        lastUsedIndex = -1;
        timer = new NotMonoBehaviourTimer();
        StartDelayTimer();
    }

    private void TryActivateHighlight()
    {
        randomIndexes.Clear();

        // The two loops skip lastUsedIndex. For example, with four boosts and lastUsedIndex 1,
        // indices 0, 2 and 3 are candidates.
        for (int i = 0; i < lastUsedIndex; i++)
        {
            if (boostControllers[i].gameObject.activeSelf && !boostControllers[i].BoostUsage)
            {
                randomIndexes.Add(i);
            }
        }

        for (int i = lastUsedIndex + 1; i < boostControllers.Length; i++)
        {
            if (boostControllers[i].gameObject.activeSelf && !boostControllers[i].BoostUsage)
            {
                randomIndexes.Add(i);
            }
        }

        lastUsedIndex = -1;

        // With no candidate, wait another delay and try again.
        if(randomIndexes.Count == 0)
        {
            StartDelayTimer();
            return;
        }

        int randomIndex = randomIndexes[UnityEngine.Random.Range(0, randomIndexes.Count)];
        boostControllers[randomIndex].highlighEffect.EnableHighlight();
        timer.TimeOutEvent += OnHighlightTimeout;
        timer.BeginCount(boostControllers[randomIndex].highlighEffect.Duration);
        lastUsedIndex = randomIndex;
    }

    private void OnBoostUsageChanged(PreingameBoostController boostController)
    {
        if (lastUsedIndex >= 0 && boostController == boostControllers[lastUsedIndex] && boostController.BoostUsage)
        {
            // The highlight timer keeps running; its timeout disables the highlight again and
            // starts the next delay.
            DisableCurrentHighlight();
            return;
        }

        if (!timer.IsActive)
        {
            StartDelayTimer();
            return;
        }
    }

    private void OnHighlightTimeout(ITimer timer)
    {
        // Unsubscribing here stops the shared timer from calling this handler during the delay
        // phase.
        timer.TimeOutEvent -= OnHighlightTimeout;
        DisableCurrentHighlight();
        StartDelayTimer();
    }

    private void OnDelayTimeOut(ITimer timer)
    {
        timer.TimeOutEvent -= OnDelayTimeOut;
        TryActivateHighlight();
    }

    private void DisableCurrentHighlight()
    {
        if (lastUsedIndex >= 0)
        {
            boostControllers[lastUsedIndex].highlighEffect.DisableHighlight();
        }
    }

    private void StartDelayTimer()
    {
        timer.TimeOutEvent += OnDelayTimeOut;
        timer.BeginCount(delay);
    }

    private void OnDestroy()
    {
        for (int i = 0; i < boostControllers.Length; i++)
        {
            PreingameBoostController boostController = boostControllers[i];
            if (boostController == null)
            {
                continue;
            }
            boostController.BoostUsageChanged -= OnBoostUsageChanged;
        }

        timer.TimeOutEvent -= OnHighlightTimeout;
        timer.TimeOutEvent -= OnDelayTimeOut;
    }
}
