using System;
using Assets.modules.utils;
using Assets.modules.utils.timer;

namespace Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager
{
    /// <summary>
    /// Restores a resource over time (lives and the like). While the value is below its
    /// incremental cap and the resource restores at all, every full RestorePeriod since
    /// LastRestoreStartTime adds RestoreDeltaValue, never past the cap. Periods that passed while
    /// the game was closed or in the background are all added at once, and the next period is
    /// counted from the last one that was due, not from now. Example: period 1800, start 1000,
    /// now 5000: two periods are due, the value grows by 2 × delta, the start becomes 4600 and the
    /// next restore comes in 1400 s.
    /// </summary>
    public class ResourceTimer
    {
        private readonly AbstractGEUserDataManager userDataManager;
        private readonly ITimer timer;
        private readonly AppStateListener appStateListener;
        private bool counting;

        public ResourceTimer(AbstractGEUserDataManager userDataManager, ResourceUserData resourceUserData, ITimer timer, AppStateListener appStateListener)
        {
            this.userDataManager = userDataManager;
            this.ResourceUserData = resourceUserData;
            this.timer = timer;
            this.appStateListener = appStateListener;
        }

        public ResourceUserData ResourceUserData { get; private set; }

        /// <summary>
        /// Time until the next restore; zero when nothing is being restored.
        /// </summary>
        public TimeSpan TimeToRestore
        {
            get { return TimeSpan.FromSeconds(Math.Max(0, ResourceUserData.TimeToRestore)); }
        }

        /// <summary>
        /// Applies the restores that are due and counts to the next one; from then on any change
        /// of the value, cap, period or restore start, and the app coming back from the
        /// background, count again.
        /// </summary>
        public void BeginCount()
        {
            if (!counting)
            {
                counting = true;
                timer.TimeOutEvent += OnTimeOut;
                ResourceUserData.ValueChangedEvent += OnResourceChanged;
                ResourceUserData.IncrementalMaxValueChangedEvent += OnResourceChanged;
                ResourceUserData.RestorePeriodChangedEvent += OnResourceChanged;
                ResourceUserData.LastRestoreStartTimeChangedEvent += OnResourceChanged;
                if (appStateListener != null)
                {
                    appStateListener.onApplicationPauseEvent += OnApplicationPause;
                }
            }
            Recount();
        }

        /// <summary>
        /// Stops counting and listening; nothing more is restored until BeginCount.
        /// </summary>
        public void EndCount()
        {
            if (counting)
            {
                counting = false;
                timer.TimeOutEvent -= OnTimeOut;
                ResourceUserData.ValueChangedEvent -= OnResourceChanged;
                ResourceUserData.IncrementalMaxValueChangedEvent -= OnResourceChanged;
                ResourceUserData.RestorePeriodChangedEvent -= OnResourceChanged;
                ResourceUserData.LastRestoreStartTimeChangedEvent -= OnResourceChanged;
                if (appStateListener != null)
                {
                    appStateListener.onApplicationPauseEvent -= OnApplicationPause;
                }
            }
            timer.EndCount();
        }

        private void Recount()
        {
            timer.EndCount();
            ApplyDueRestores();
            if (ResourceUserData.IsRegenerationRequired)
            {
                timer.BeginCount(ResourceUserData.TimeToRestore);
            }
        }

        private void ApplyDueRestores()
        {
            ResourceUserData resource = ResourceUserData;
            int period = resource.RestorePeriod;
            if (!resource.IsRegenerationRequired || period <= 0)
            {
                return;
            }

            int start = resource.LastRestoreStartTime;
            int now = TimeUtils.GetUnixTimeStamp();
            if (now < start)
            {
                return;
            }

            int duePeriods = (now - start) / period;
            if (duePeriods <= 0)
            {
                return;
            }

            long gain = (long)duePeriods * resource.RestoreDeltaValue;
            int delta = (int)Math.Min(gain, resource.IncrementalMaxValue - resource.Value);
            userDataManager.applayUDModifications(resource.CreateModificationOnRestore(delta, start + duePeriods * period));
        }

        private void OnTimeOut(ITimer sender)
        {
            Recount();
        }

        private void OnResourceChanged(int previousValue)
        {
            Recount();
        }

        private void OnApplicationPause(bool paused)
        {
            if (!paused)
            {
                Recount();
            }
        }
    }
}
