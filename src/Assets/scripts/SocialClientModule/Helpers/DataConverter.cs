using System.Collections.Generic;

namespace Assets.Scripts.SocialClientModule.Helpers
{
    /// <summary>
    /// Reads typed values out of parsed Graph API dictionaries.
    /// </summary>
    public static class DataConverter
    {
        /// <summary>
        /// The value under key as T, or default(T) when the key is missing or holds another type, so
        /// an optional field such as "to" of an app request reads as null.
        /// </summary>
        public static T TryParse<T>(Dictionary<string, object> dataSource, string key)
        {
            object value;
            if (dataSource != null && dataSource.TryGetValue(key, out value) && value is T)
            {
                return (T)value;
            }
            return default(T);
        }
    }
}
