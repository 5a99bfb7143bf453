/*
 * Forwards Unity's OnApplicationPause callback, with its paused flag, to every subscriber of
 * onApplicationPauseEvent.
 */
using System;
using UnityEngine;

public class AppStateListener : MonoBehaviour
{
    private void OnApplicationPause(bool isPause)
    {
        if (onApplicationPauseEvent != null)
        {
            onApplicationPauseEvent(isPause);
        }
    }

    public event Action<bool> onApplicationPauseEvent;
}
