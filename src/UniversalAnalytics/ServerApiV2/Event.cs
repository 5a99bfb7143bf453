/*
 * Holds one tracked event: its name, Unix timestamp and arguments. The constructor copies the
 * arguments, so later changes to the caller's dictionary do not reach the stored event.
 */
using System.Collections.Generic;

namespace UniversalAnalytics.ServerApiV2
{
    public class Event
    {
        public string name;
        public Dictionary<string, string> args;
        public long timestamp;

        public Event(string n, long t, Dictionary<string, string> a)
        {
            name = n;
            args = new Dictionary<string, string>(a);
            timestamp = t;
        }
    }
}
