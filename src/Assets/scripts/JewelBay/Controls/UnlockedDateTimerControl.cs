using Assets.modules.utils.DateUtils;
using System;
using UnityEngine;

namespace Assets.scripts.JewelBay.Controls
{
    /// <summary>
    /// таймер даты, не работает с ресурсами, только как отображающий
    /// прошедшее время - часы, минуты, секунды
    /// </summary>
    public class UnlockedDateTimerControl : TimerControl
    {
        /// <summary>
        /// отображает лейбл таймера в виде часы, минуты, секунды
        /// </summary>
        protected override void SetTimerLabel()
        {
            // Negative durations clamp to zero, so an expired timer shows "00:00" rather than
            // negative time.
            int duration = Mathf.Max(0, (int) Duration);
            string label = TimeSpanUtil.GetDateLabel(duration, false, null);
            if (string.IsNullOrEmpty(label))
            {
                // mm:ss wraps every hour, e.g. 3725 seconds shows "02:05".
                DateTime timer = new DateTime(0).AddSeconds(duration);
                Label.text = timer.ToString("mm:ss");
            }
            else Label.text = label;
        }
    }
}
