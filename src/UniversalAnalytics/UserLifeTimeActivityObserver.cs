/*
 * Sends a "sessionTracking" design event through the GameEventManager as soon as that manager
 * exists, and then again every intervalMinutes of real time.
 */
using System.Collections;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityUtils.GameEventModule;

namespace UniversalAnalytics
{
    public class UserLifeTimeActivityObserver : MonoBehaviour
    {
        [Range(1, 1440)]
        public int intervalMinutes = 1;

        void Start()
        {
            StartCoroutine(WatchCoroutine());
        }

        private GameEventManager EventManager
        {
            get { return ComponentProvider.GetProviderComponent(typeof (GameEventManager)) as GameEventManager; }
        }

        IEnumerator WatchCoroutine()
        {
            // Skips the first frame, then polls every frame until the provider returns a
            // GameEventManager.
            yield return null;
            while (EventManager == null)
            {
                yield return null;
            }
            while (true)
            {
                SendEvent();
                // The realtime wait ignores timeScale; for example 5 minutes waits 300 s. The
                // interval is reread on each pass, so a change takes effect after the current
                // wait.
                yield return new WaitForSecondsRealtime(intervalMinutes*60);
            }
        }

        void SendEvent()
        {
            GameEventsArgs args = new DesignEventArgs("sessionTracking", "Timing", intervalMinutes.ToString());
            GameEventManager eventManager = EventManager;
            eventManager.Notify(eventManager.RegisterGameEvent("sessionTracking"), args);
        }
    }
}
