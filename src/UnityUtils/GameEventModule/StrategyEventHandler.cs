/*
 * Maps each event ID to an ordered list of handlers and invokes them all with the event arguments
 * when ProcessEvent is called for that ID.
 */
using System.Collections.Generic;

namespace UnityUtils.GameEventModule
{
    public class StrategyEventHandler<T, Y>
    {
        public delegate void EventHandlerDelegate(T eventArgs);

        private Dictionary<Y, List<System.Delegate>> _strategyContainer;

        public StrategyEventHandler()
        {
            _strategyContainer = new Dictionary<Y, List<System.Delegate>>();
        }

        /// <summary>
        /// The list is created on the first handler for an ID. The same handler added twice is
        /// invoked twice.
        /// </summary>
        public void AddEventHandler(Y eventId, EventHandlerDelegate eventHandler)
        {
            List<System.Delegate> handlers;
            if (!_strategyContainer.TryGetValue(eventId, out handlers))
            {
                handlers = new List<System.Delegate>();
                _strategyContainer[eventId] = handlers;
            }
            handlers.Add(eventHandler);
        }

        public void ProcessEvent(Y eventId, T eventArgs)
        {
            List<System.Delegate> handlers;
            if (!_strategyContainer.TryGetValue(eventId, out handlers))
                return;
            // Handlers run in insertion order through DynamicInvoke. An unknown ID does nothing,
            // and an exception from one handler stops the rest.
            handlers.ForEach(x => x.DynamicInvoke(eventArgs));
        }

        public bool DeleteEventHandler(Y eventId, EventHandlerDelegate eventHandler)
        {
            // Indexing directly throws KeyNotFoundException for an ID that never had a handler.
            // Remove drops only the first matching delegate.
            return _strategyContainer[eventId].Remove(eventHandler);
        }

        public void DeleteAllEventHandlers(Y eventId)
        {
            // The ID stays registered with an empty list, and an unknown ID throws.
            _strategyContainer[eventId].Clear();
        }

        public void Clear()
        {
            _strategyContainer.Clear();
        }
    }
}
