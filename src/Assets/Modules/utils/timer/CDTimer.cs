using System;
using UnityEngine;

namespace Assets.modules.utils.timer
{
    /// <summary>
    /// A countdown on its own object, counted in game time frame by frame, so it stands still
    /// while the game is paused (timeScale 0) or the app is. The owner destroys the object when
    /// done with it.
    /// </summary>
    public class CDTimer : MonoBehaviour, ITimer
    {
        public event Action<ITimer> TimeOutEvent;

        private float startTime;
        private float duration;
        private float timeToStop;
        private bool isActive;

        public static CDTimer createTimer()
        {
            return new GameObject("CDTimer").AddComponent<CDTimer>();
        }

        #region ITimer

        public bool PauseOnAppPause
        {
            get { return true; }
        }

        public float StartTime
        {
            get { return startTime; }
        }

        /// <summary>
        /// Seconds left; 0 when not counting.
        /// </summary>
        public float TimeToStop
        {
            get { return isActive ? timeToStop : 0; }
        }

        public bool IsActive
        {
            get { return isActive; }
        }

        public float Duration
        {
            get { return duration; }
        }

        /// <summary>
        /// Starts again from duration when already counting. A duration of 0 or less times out on
        /// the next frame.
        /// </summary>
        public void BeginCount(float duration)
        {
            this.duration = duration;
            timeToStop = duration;
            startTime = Time.time;
            isActive = true;
        }

        public void EndCount()
        {
            isActive = false;
        }

        #endregion

        /// <summary>
        /// The count is ended before the event is raised, so a handler sees IsActive as false and
        /// may begin again.
        /// </summary>
        private void Update()
        {
            if (!isActive)
                return;

            timeToStop -= Time.deltaTime;
            if (timeToStop <= 0)
            {
                timeToStop = 0;
                isActive = false;
                if (TimeOutEvent != null)
                    TimeOutEvent(this);
            }
        }
    }
}
