/*
 * Counts frames to keep an average frame rate that is recomputed every 30 seconds. It also adds
 * load time and the previous scene's average frame rate to scene-loading events passing through
 * the GameEventManager. Update feeds both counters every frame, the coroutine turns the general
 * counter into AverageFps, and ProcessEvent reads and resets the scene counters as start and
 * loaded events arrive. The scene average needs a SceneLoaded to have come before a
 * SceneLoadingStarted, and the load time needs a start to have come before a loaded.
 */
using System.Collections;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityUtils.GameEventModule;

namespace UniversalAnalytics
{
    public class FpsTracker : MonoBehaviour, IGameEventProcessor
    {
        private int frameCountAvg;
        private float lastUpdateAvg;
        private int currentAvgFps;

        private bool wasSceneLoadingStart;
        private bool wasSceneLoadingFinish;
        private float lastSceneLoadingStart;
        private int framesSinceSceneStart;
        private float timeSinceSceneStart;

        public int AverageFps
        {
            get { return currentAvgFps; }
        }

        void Awake () {
            // The coroutine runs on the shared runner, so destroying this component does not stop
            // it.
            CoroutineRunner.ImmortalInstance.StartCoroutine(RecountFPSRoutine());
            wasSceneLoadingFinish = wasSceneLoadingStart = false;
            GameEventManager eventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            eventManager.RegisterEventProcessor(this);
        }
	
        IEnumerator RecountFPSRoutine()
        {
            while(true)
            {
                yield return new WaitForSeconds(30.0f);
                RecountFPS();
            }
        }

        void RecountFPS()
        {
            float timeDelta = Time.realtimeSinceStartup - lastUpdateAvg;
		
			if (timeDelta > 1.0f)
			{
                // Example: 1800 frames over 30 s give 60. The cast truncates, so 59.9 becomes 59,
                // and a result of zero keeps the previous value.
                float newFps = frameCountAvg / timeDelta;
				lastUpdateAvg = Time.realtimeSinceStartup;
				frameCountAvg = 0;
                if (newFps > 0f)
                {
                    currentAvgFps = (int)newFps;
                }
			}
        }

        public void Update()
        {
            ++frameCountAvg;
            ++framesSinceSceneStart;
            timeSinceSceneStart += Time.unscaledDeltaTime;
        }
        public void ProcessEvent(string eventId, GameEventsArgs eventArgs)
        {
            if (eventId == "SceneLoaderManager.SceneLoadingStarted")
            {
                if (wasSceneLoadingFinish)
                {
                    // Frames and unscaled time since the last SceneLoaded; for example 600 frames
                    // over 20 s write 30.
                    float avgSceneFPS = framesSinceSceneStart/timeSinceSceneStart;
                    eventArgs.SetArg("averageSceneFps", avgSceneFPS.ToString("f7"));
                }
                wasSceneLoadingStart = true;
                lastSceneLoadingStart = Time.realtimeSinceStartup;
            }
            else if (eventId == "SceneLoaderManager.SceneLoaded")
            {
                if (wasSceneLoadingStart)
                {
                    float timeOfLoading = Time.realtimeSinceStartup - lastSceneLoadingStart;
                    eventArgs.SetArg("time", timeOfLoading.ToString("f7"));
                }
                wasSceneLoadingFinish = true;
                // Resetting here makes the next start event measure only the scene just loaded.
                framesSinceSceneStart = 0;
                timeSinceSceneStart = 0f;
            }
        }
    }
}
