/*
 * Static helpers that run EventDelegate callbacks. They skip an empty list or a null single
 * callback, and wrap a single callback in a one-element list for EventDelegate.Execute.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Assets.scripts.JewelBay.Helpers
{
    public class ActionInvoker : MonoBehaviour
    {
        public static void InvokeCallbacks(List<EventDelegate> delegates)
        {
            if (delegates.Count > 0)
                EventDelegate.Execute(delegates);
        }

        public static void InvokeCallback(EventDelegate delegateCallback)
        {
            if (delegateCallback == null)
                return;

            EventDelegate.Execute(new List<EventDelegate> { delegateCallback });
        }
    }
}
