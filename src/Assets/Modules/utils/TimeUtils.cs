using System;
using Assets.modules.utils.DateUtils;

namespace Assets.modules.utils
{
    /// <summary>
    /// Unix time in whole seconds (UTC), the clock user data and timers are stamped with.
    /// </summary>
    public static class TimeUtils
    {
        public static int GetUnixTimeStamp()
        {
            return DateTime2UnixTimeStamp(DateTime.UtcNow);
        }

        /// <summary>
        /// A local or unspecified time is taken as local time and converted to UTC first.
        /// </summary>
        public static int DateTime2UnixTimeStamp(this DateTime dateTime)
        {
            return (int)(dateTime.ToUniversalTime() - TimeSpanUtil.UnixEpoch).TotalSeconds;
        }

        /// <summary>
        /// The UTC time of the timestamp.
        /// </summary>
        public static DateTime UnixTimeStamp2DateTime(int timestamp)
        {
            return TimeSpanUtil.UnixEpoch.AddSeconds(timestamp);
        }
    }
}
