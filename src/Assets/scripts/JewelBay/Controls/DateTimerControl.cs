using Assets.modules.utils.DateUtils;
using System;
using UnityEngine;

namespace Assets.scripts.JewelBay.Controls
{
    /// <summary>
    /// контрол таймера, отображающего время в виде:
    /// к примеру 4 дня 5 часов или 12 часов 5 минут
    /// </summary>
    public class DateTimerControl : TimerControl
    {
        /// <summary>
        /// каждое обновление контрола - производим установку
        /// лейбл таймера в заданное текущее состояние
        /// </summary>
        protected override void SetTimerLabel()
        {
            // Duration is cast to whole seconds, so fractions are dropped.
            string label = TimeSpanUtil.GetDateLabel((int) Duration, true, null);

            // An empty label falls back to minutes and seconds, e.g. 125 seconds shows "02:05".
            if (string.IsNullOrEmpty(label))
            {
                DateTime timer = new DateTime(0).AddSeconds(Duration);
                Label.text = timer.ToString("mm:ss");
            }
            else Label.text = label;
        }
    }
}
