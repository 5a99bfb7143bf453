/*
 * Static helpers that choose between a stored value and an incoming one, keeping the old value
 * whenever the new one is null or empty.
 */
using System;
using System.Collections.Generic;

namespace Assets.scripts.Controllers.UserProfileControllers
{
    public class UserDataHelper
    {
        public UserDataHelper()
        { }

        public static string SelectValue(string oldValue, string newValue)
        {
            return String.IsNullOrEmpty(newValue) ? oldValue : newValue;
        }

        public static string SelectValue(string oldValue, string key, Dictionary<string, object> fields)
        {
            // A missing key, or a value that is not a string (the as cast gives null), keeps
            // oldValue.
            if (!fields.ContainsKey(key)) return oldValue;
            return SelectValue(oldValue, fields[key] as string);
        }
    }
}
