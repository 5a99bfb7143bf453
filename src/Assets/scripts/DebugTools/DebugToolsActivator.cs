/*
 * Opens the debug tools menu. DebugToolsActivator passes the request to toolsProvider and logs an
 * error when there is none. DebugToolsClickActivator calls it once its UIButton has been clicked
 * enough times within a time window.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    public abstract class DebugToolsActivator : BaseDebugComponent
    {
        protected void ActivateTools()
        {
            var provider = toolsProvider;
            if (provider == null)
            {
                Debug.LogError("DebugToolsProvider not found");
                return;
            }
            provider.ActivateTools();
        }
    }

    [RequireComponent(typeof(UIButton))]
    public class DebugToolsClickActivator : DebugToolsActivator
    {
        public int amountOfClicks = 1;
        public float timeToClicks = 3f;

        /// <summary>
        /// Unscaled times of recent clicks; on each click, entries older than timeToClicks are
        /// dropped.
        /// </summary>
        List<float> timeStamps = new List<float>();

        public void Clicked()
        {
            timeStamps.Add(Time.unscaledTime);
            for (var i = timeStamps.Count - 1; i >= 0; i--)
            {
                if (Time.unscaledTime - timeStamps[i] > timeToClicks)
                {
                    timeStamps.RemoveAt(i);
                }
            }

            // With amountOfClicks 5 and timeToClicks 3, five clicks within three seconds open the
            // tools. The list is then cleared, so the next opening needs a full set of clicks
            // again.
            if (timeStamps.Count >= amountOfClicks)
            {
                timeStamps.Clear();
                ActivateTools();
            }
        }

        protected override void Init()
        {
            // Registers the click handler with the button before the base setup runs.
            GetComponent<UIButton>().onClick.Add(new EventDelegate(Clicked));
            base.Init();
        }
    }
}
