/*
 * Wraps an ITimer countdown for an offer and formats the remaining time with localized unit
 * suffixes. Start subscribes to the timer's timeout before beginning the count. When the timeout
 * fires, OnTimeOut stops the count, unsubscribes and then raises TimedOut. EndCount stops and
 * unsubscribes without raising TimedOut.
 */
using System;
using System.Text;
using Assets.modules.utils.timer;
using UnityEngine;

namespace Sales
{
    public class OfferTimer
    {
        public const string SECONDS_LOCALIZATION_KEY = "seconds_icon";
        public const string MINUTES_LOCALIZATION_KEY = "minutes_icon";
        public const string HOURS_LOCALIZATION_KEY = "hours_icon";
        public const string DAYS_LOCALIZATION_KEY = "days_icon";

        public event Action<OfferTimer> TimedOut;

        private ITimer timer;
        private StringBuilder stringBuilder;

        public OfferTimer()
        {
            timer = new NotMonoBehaviourTimer();
        }

        public void Start(float duration)
        {
            // A second Start while the count runs is refused and logged, which keeps the timeout
            // handler from being subscribed twice.
            if (timer.IsActive == true)
            {
                DebugConsole.Log("Timer is already active", LogType.Error);
                return;
            }

            timer.TimeOutEvent += OnTimeOut;
            timer.BeginCount(duration);
        }

        public void EndCount()
        {
            OnEndCount();
        }

        public string GetDefaultFormattedString()
        {
            const int SECONDS_IN_DAY = 24 * 60 * 60;
            const int SECONDS_IN_HOUR = 60 * 60;
            const int SECONDS_IN_MINUTE = 60;

            if (stringBuilder == null)
            {
                // The builder is created once and cleared on later calls, because
                // OfferButton.Update calls this every frame.
                stringBuilder = new StringBuilder(9);
            }
            else
            {
                stringBuilder.Length = 0;
            }

            // Remaining seconds are truncated to an int. For example, 93784 gives 1 day and
            // returns only the days, 5025 gives 1 hour 23 minutes, and 125 gives 2 minutes 5
            // seconds.
            int timeLeft = (int)timer.TimeToStop;
            int days = timeLeft / SECONDS_IN_DAY;

            if (days > 0)
            {
                stringBuilder.Append(days);
                stringBuilder.Append(Localization.Get(DAYS_LOCALIZATION_KEY));
                return stringBuilder.ToString();
            }

            int hours = (timeLeft / SECONDS_IN_HOUR) % 24;
            // The modulo by 60 strips whole hours from the minute count, so 5025 seconds gives 83
            // % 60 = 23 minutes.
            int minutes = (timeLeft / SECONDS_IN_MINUTE) % SECONDS_IN_MINUTE;

            if (hours > 0)
            {
                stringBuilder.Append(hours);
                stringBuilder.Append(Localization.Get(HOURS_LOCALIZATION_KEY));
                stringBuilder.Append(" ");
                stringBuilder.Append(minutes);
                stringBuilder.Append(Localization.Get(MINUTES_LOCALIZATION_KEY));
                return stringBuilder.ToString();
            }

            int seconds = timeLeft % SECONDS_IN_MINUTE;

            stringBuilder.Append(minutes);
            stringBuilder.Append(Localization.Get(MINUTES_LOCALIZATION_KEY));
            stringBuilder.Append(" ");
            stringBuilder.Append(seconds);
            stringBuilder.Append(Localization.Get(SECONDS_LOCALIZATION_KEY));

            return stringBuilder.ToString();
        }

        private void OnTimeOut(ITimer timer)
        {
            OnEndCount();

            if (TimedOut != null)
            {
                TimedOut(this);
            }
        }

        private void OnEndCount()
        {
            timer.EndCount();
            // Unsubscribing here lets a later Start subscribe once again.
            timer.TimeOutEvent -= OnTimeOut;
        }
    }
}
