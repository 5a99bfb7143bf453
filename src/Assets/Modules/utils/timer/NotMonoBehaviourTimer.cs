/*
 * Counts down a whole-second duration on a System.Timers.Timer that ticks every 1000 ms, and
 * raises TimeOutEvent once when the elapsed Unix seconds reach the duration. BeginCount records
 * the start stamp and starts ticking. Each tick compares the elapsed time with the duration.
 * EndCount, or the timeout itself, stops the timer and clears isActive. It needs no MonoBehaviour,
 * so it is created with new.
 */
using System;
using System.Timers;



namespace Assets.modules.utils.timer
{
    public class NotMonoBehaviourTimer : ITimer
    {
        protected bool pauseOnAppPause;

        /// <summary>
        /// Unix timestamp in whole seconds, taken by BeginCount; TimeToStop and onElapsed both
        /// measure from it.
        /// </summary>
        protected int startTime;
        protected bool isActive;
        protected int duration;

        protected System.Timers.Timer timer;

        public NotMonoBehaviourTimer()
        {
            pauseOnAppPause = false;

            timer = new System.Timers.Timer();
            // Elapsed is raised through the synchronizing object built from InGThreadReturner, so
            // onElapsed and TimeOutEvent handlers run wherever that object dispatches rather than
            // on the timer's own thread.
            timer.SynchronizingObject = InGThreadReturner.GThreadSynchronizeInvoke.GetJumper(InGThreadReturner.getInstance(), false);
            timer.Interval = 1000;
            timer.AutoReset = true;
            timer.Elapsed += this.onElapsed;
        }

        #region ITimer

        public bool PauseOnAppPause
        {
            get { return pauseOnAppPause; }
        }

        public event Action<ITimer> TimeOutEvent;

        public float StartTime
        {
            get { return startTime; }
        }
        public float TimeToStop
        {
            get
            {
                // Remaining whole seconds, and 0 while inactive: duration 10 started at stamp 1000
                // and read at 1004 gives 6.
                return isActive ? duration - (TimeUtils.GetUnixTimeStamp() - startTime) : 0;
            }
        }

        public bool IsActive
        {
            get { return isActive; }
        }

        public float Duration
        {
            get { return duration; }
        }

        #endregion

        public virtual void BeginCount(float duration)
        {
            // Durations are clamped to at least one second and rounded to whole seconds: 0.3
            // becomes 1, 2.4 becomes 2 and 2.6 becomes 3.
            if (duration < 1)
                duration = 1;

            // Restarting while active ends the running count first, without raising TimeOutEvent.
            if (isActive)
                onEndCount();

            this.duration = (int)System.Math.Round(duration);            
            startTime = TimeUtils.GetUnixTimeStamp();

            StartTicks();         
        }

        protected void StartTicks()
        {
            if (duration <= 0)
                return;
            isActive = true;

            timer.Start();
        }

        public void EndCount()
        {
            if (isActive)
                onEndCount();
        }

        protected virtual void onEndCount()
        {
            isActive = false;

            timer.Stop();
        }        

        private void onElapsed(object sender, ElapsedEventArgs eArgs)
        {
            // A tick that was already queued when the count ended is ignored.
            if (!isActive)
                return;

            // The check runs only on the one-second ticks against whole-second stamps, so the
            // timeout can arrive up to about a second after the duration.
            if (TimeUtils.GetUnixTimeStamp() - startTime >= duration)
            {
                // The count ends before the event fires, so handlers see IsActive as false and may
                // call BeginCount again.
                onEndCount();  
                if (TimeOutEvent != null)
                    TimeOutEvent(this);
            }               
        }
    }
}
