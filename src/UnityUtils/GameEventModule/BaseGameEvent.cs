/*
 * Plain data types for game events. BaseGameEvent holds an ID, a name and arguments,
 * DesignEventArgs fills an argument dictionary tagged as a design event, and EventsContainer keeps
 * a set of registered event IDs.
 */
using System.Collections.Generic;

namespace UnityUtils.GameEventModule
{
    public class BaseGameEvent
    {
        public BaseGameEvent(string eventID, string eventName = "")
        {
            EventID = eventID;
            EventName = eventName;
        }

        public string EventID { get; set; }

        public string EventName { get; set; }

        public GameEventsArgs GameEventArgs { get; set; }
    }

    public class DesignEventArgs : GameEventsArgs
    {
        /// <summary>
        /// Each constructor passes null to the base, then replaces _args with a new dictionary and
        /// stores Type = DesignEvent plus its named values; the sender goes into Sernder.
        /// </summary>
        public DesignEventArgs(string category, string subCategory, string result, object imSender = null) : base(null)
        {
            Sernder = imSender;
            _args = new Dictionary<string, object>();

            SetArg("Type", "DesignEvent");
            SetArg("Category", category);
            SetArg("SubCategory", subCategory);
            SetArg("Result", result);
        }

        /// <summary>
        /// Generic form that stores its values under the keys arg1 to arg4 instead of category
        /// names; the next constructor adds arg5.
        /// </summary>
        public DesignEventArgs(string arg1, string arg2, string arg3, string arg4, object imSender = null) : base(null)
        {
            Sernder = imSender;
            _args = new Dictionary<string, object>();

            SetArg("Type", "DesignEvent");
            SetArg("arg1", arg1);
            SetArg("arg2", arg2);
            SetArg("arg3", arg3);
            SetArg("arg4", arg4);
        }

        public DesignEventArgs(string arg1, string arg2, string arg3, string arg4, string arg5, object imSender = null) : base(null)
        {
            Sernder = imSender;
            _args = new Dictionary<string, object>();

            SetArg("Type", "DesignEvent");
            SetArg("arg1", arg1);
            SetArg("arg2", arg2);
            SetArg("arg3", arg3);
            SetArg("arg4", arg4);
            SetArg("arg5", arg5);
        }
    }

    public class EventsContainer
    {
        /// <summary>
        /// Registered event IDs; duplicates collapse into one entry.
        /// </summary>
        HashSet<string> _events;

        public EventsContainer()
        {
            _events = new HashSet<string>();
        }

        public bool CheckEventExists(string eventID)
        {
            return _events.Contains(eventID);
        }

        /// <summary>
        /// Adding an ID that already exists changes nothing, and the ID is returned either way.
        /// </summary>
        public string CreateEvent(string eventID, bool isUnique = true)
        {
            _events.Add(eventID);
            return eventID;
        }

        /// <summary>
        /// Returns false when the ID was not registered.
        /// </summary>
        public bool DeleteEvent(string eventID)
        {
            return _events.Remove(eventID);
        }
    }
}
