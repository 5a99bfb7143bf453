/*
 * Time helpers. GetDateLabel turns a duration in seconds into localized "count unit" text through
 * GetDateValues. GetDateValues tries weeks, then days, then hours, and finally "mm:ss", choosing a
 * plural-form localization key from the count. The class also converts between DateTime and
 * milliseconds since the Unix epoch, and offers unit converters that all go through TimeSpan.
 */
using System;
using UnityEngine;

namespace Assets.modules.utils.DateUtils
{
    public static class TimeSpanUtil
    {
        public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// utc is a number of seconds, since GetDateValues reads it with TimeSpan.FromSeconds. Zero
        /// or negative input returns null. With a template, {0} is the count and {1} the unit text.
        /// </summary>
        public static string GetDateLabel(int utc, bool round,string template = null)
        {
            if (utc <= 0)
            {
                return null;
            }

            int amount;
            string label;
            GetDateValues(utc, round, out amount, out label);
            // A zero amount comes only from the sub-hour branch. There the label already holds the
            // whole "mm:ss" value, for example 125 gives "02:05", so no count is prefixed.
            if (amount == 0)
            {
                return string.IsNullOrEmpty(template) ? label : string.Format(template, label);
            }

            // A non-zero count with an empty unit gives null rather than a bare number.
            if (string.IsNullOrEmpty(label))
            {
                return null;
            }

            return string.IsNullOrEmpty(template) ?
                    $"{amount} {label}"
                    : string.Format(template, amount, label);
        }

        public static DateTime FromMillisecondsSinceUnixEpoch(long milliseconds)
        {
            // Result has DateTimeKind.Utc because UnixEpoch does.
            DateTime dateTime = UnixEpoch + TimeSpan.FromMilliseconds(milliseconds);
            return dateTime;
        }

        /// <summary>
        /// Inverse of FromMillisecondsSinceUnixEpoch. ToUniversalTime treats Local and Unspecified
        /// values as local time before the epoch is subtracted.
        /// </summary>
        public static double GetUtcOffset(DateTime dateTime)
        {
            DateTime d = dateTime.ToUniversalTime();
            TimeSpan r = d.Subtract(UnixEpoch);
            return r.TotalMilliseconds;
        }

        #region ConvertMilliseconds
        /// <summary>
        /// Every converter goes through TimeSpan, so inputs outside TimeSpan's range throw
        /// OverflowException.
        /// </summary>
        public static double ConvertMillisecondsToDays(double milliseconds)
        {
            return TimeSpan.FromMilliseconds(milliseconds).TotalDays;
        }

        public static double ConvertSecondsToDays(double seconds)
        {
            return TimeSpan.FromSeconds(seconds).TotalDays;
        }

        public static double ConvertMinutesToDays(double minutes)
        {
            return TimeSpan.FromMinutes(minutes).TotalDays;
        }

        public static double ConvertHoursToDays(double hours)
        {
            return TimeSpan.FromHours(hours).TotalDays;
        }

        public static double ConvertMillisecondsToHours(double milliseconds)
        {
            return TimeSpan.FromMilliseconds(milliseconds).TotalHours;
        }

        public static double ConvertSecondsToHours(double seconds)
        {
            return TimeSpan.FromSeconds(seconds).TotalHours;
        }

        public static double ConvertMinutesToHours(double minutes)
        {
            return TimeSpan.FromMinutes(minutes).TotalHours;
        }

        public static double ConvertDaysToHours(double days)
        {
            return TimeSpan.FromDays(days).TotalHours;
        }

        public static double ConvertMillisecondsToMinutes(double milliseconds)
        {
            return TimeSpan.FromMilliseconds(milliseconds).TotalMinutes;
        }

        public static double ConvertSecondsToMinutes(double seconds)
        {
            return TimeSpan.FromSeconds(seconds).TotalMinutes;
        }

        public static double ConvertHoursToMinutes(double hours)
        {
            return TimeSpan.FromHours(hours).TotalMinutes;
        }

        public static double ConvertDaysToMinutes(double days)
        {
            return TimeSpan.FromDays(days).TotalMinutes;
        }

        public static double ConvertMillisecondsToSeconds(double milliseconds)
        {
            return TimeSpan.FromMilliseconds(milliseconds).TotalSeconds;
        }

        public static double ConvertMinutesToSeconds(double minutes)
        {
            return TimeSpan.FromMinutes(minutes).TotalSeconds;
        }

        public static double ConvertHoursToSeconds(double hours)
        {
            return TimeSpan.FromHours(hours).TotalSeconds;
        }

        public static double ConvertDaysToSeconds(double days)
        {
            return TimeSpan.FromDays(days).TotalSeconds;
        }

        public static double ConvertSecondsToMilliseconds(double seconds)
        {
            return TimeSpan.FromSeconds(seconds).TotalMilliseconds;
        }

        public static double ConvertMinutesToMilliseconds(double minutes)
        {
            return TimeSpan.FromMinutes(minutes).TotalMilliseconds;
        }

        public static double ConvertHoursToMilliseconds(double hours)
        {
            return TimeSpan.FromHours(hours).TotalMilliseconds;
        }

        public static double ConvertDaysToMilliseconds(double days)
        {
            return TimeSpan.FromDays(days).TotalMilliseconds;
        }
        #endregion ConvertMilliseconds

        /// <summary>
        /// Picks the largest fitting unit. Every branch assigns both out values before returning.
        /// </summary>
        private static void GetDateValues(int utc, bool round, out int amount, out string label)
        {
            TimeSpan utcTimeSpan = TimeSpan.FromSeconds(utc);
            // Weeks always round, whatever the round flag says. For example, 10 days gives
            // round(1.43) = 1 week, and 11 days gives round(1.57) = 2 weeks. A span just over 6
            // days already counts as 1 week.
            int weeks = Mathf.RoundToInt((float)utcTimeSpan.TotalDays / 7);
            if (utcTimeSpan.TotalDays > 6 && weeks > 0)
            {
                amount = weeks;
                // Keys by count: 1 week, 2 to 4 weeks, and 5 or more weeks.
                if (weeks <= 1)
                {
                    label = Localization.Get("week_1_time");
                }
                else if (weeks >= 2 && weeks <= 4)
                {
                    label = Localization.Get("week_234_time");
                }
                else
                {
                    label = Localization.Get("week_n_time");
                }
                return;
            }

            // With round, 1.6 days gives 2. Without it, only the whole Days component counts,
            // giving 1. This branch sees at most 6 days, because longer spans took the week
            // branch.
            int days = round ? Mathf.RoundToInt((float)utcTimeSpan.TotalDays) : utcTimeSpan.Days;
            if (days > 0)
            {
                amount = days;
                if (days <= 1)
                {
                    label = Localization.Get("day_time");
                }
                else if (days >= 1 && days <= 4)
                {
                    label = Localization.Get("days_2_4_time");
                }
                else
                {
                    label = Localization.Get("days_time");
                }
                return;
            }

            // With round, hours is RoundToInt(TotalHours). Without it, only the Hours component (0
            // to 23) is used.
            int hours = round ? Mathf.RoundToInt((float)utcTimeSpan.TotalHours) : utcTimeSpan.Hours;
            amount = hours;
            if (hours <= 0)
            {
                // new DateTime() is midnight of year 1, so formatting "mm:ss" shows the minutes
                // and seconds within the hour. For example, 125 gives "02:05" with amount 0.
                var timeUTC = new DateTime().AddSeconds(utc);
                label = timeUTC.ToString("mm:ss");
                return;
            }
            else if (hours == 1)
            {
                label = Localization.Get("hour_time");
            }
            else
            {
                // The key is chosen by the last digit of the count: 3 and 12 take hours_2_4_time,
                // while 11 and 5 take hours_time.
                int hourTail = hours % 10;
                if (hourTail > 1 && hourTail <= 4)
                {
                    label = Localization.Get("hours_2_4_time");
                    return;
                }
                else
                {
                    label = Localization.Get("hours_time");
                }
            }
        }
    }
}
