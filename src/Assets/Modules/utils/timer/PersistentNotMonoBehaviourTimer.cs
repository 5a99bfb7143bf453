using System.Collections.Generic;
using Assets.modules.utils;
using Assets.modules.utils.timer;
using UnityEngine;

namespace Assets.Modules.utils
{
    /// <summary>
    /// A named countdown that outlives the app: its start and duration are kept in PlayerPrefs
    /// while it runs, and GetTimerByName picks a running count up again after a restart. There
    /// is one timer per name.
    /// </summary>
    public class PersistentNotMonoBehaviourTimer : NotMonoBehaviourTimer
    {
        private const string PrefsPrefix = "PersistentTimer.";

        private static readonly Dictionary<string, PersistentNotMonoBehaviourTimer> timers =
            new Dictionary<string, PersistentNotMonoBehaviourTimer>();

        private readonly string startKey;
        private readonly string durationKey;

        private PersistentNotMonoBehaviourTimer(string name)
        {
            startKey = PrefsPrefix + name + ".start";
            durationKey = PrefsPrefix + name + ".duration";
        }

        public static PersistentNotMonoBehaviourTimer GetTimerByName(string name)
        {
            PersistentNotMonoBehaviourTimer timer;
            if (!timers.TryGetValue(name, out timer))
            {
                timer = new PersistentNotMonoBehaviourTimer(name);
                timer.Restore();
                timers.Add(name, timer);
            }
            return timer;
        }

        public override void BeginCount(float duration)
        {
            base.BeginCount(duration);
            PlayerPrefs.SetInt(startKey, startTime);
            PlayerPrefs.SetInt(durationKey, this.duration);
            PlayerPrefs.Save();
        }

        protected override void onEndCount()
        {
            base.onEndCount();
            Forget();
        }

        /// <summary>
        /// Goes on counting a stored count that has time left; a stored count that ran out while
        /// the app was closed is dropped without a timeout.
        /// </summary>
        private void Restore()
        {
            if (!PlayerPrefs.HasKey(startKey) || !PlayerPrefs.HasKey(durationKey))
                return;

            int storedStart = PlayerPrefs.GetInt(startKey);
            int storedDuration = PlayerPrefs.GetInt(durationKey);
            if (TimeUtils.GetUnixTimeStamp() - storedStart < storedDuration)
            {
                startTime = storedStart;
                duration = storedDuration;
                StartTicks();
            }
            else
            {
                Forget();
            }
        }

        private void Forget()
        {
            PlayerPrefs.DeleteKey(startKey);
            PlayerPrefs.DeleteKey(durationKey);
            PlayerPrefs.Save();
        }
    }
}
