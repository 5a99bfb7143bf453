namespace UnityUtils.GameEventModule
{
    /// <summary>
    /// Routes OnNext to handlers registered per event ID; completion and error notifications are
    /// ignored.
    /// </summary>
    public class ObserverEventHandler : StrategyEventHandler<GameEventsArgs, string>, IGameEventObserver
    {
        public ObserverEventHandler()
        {

        }

        public void OnCompleted(string eventId)
        {

        }

        public void OnError(GameEventsArgs gameEventArgs)
        {

        }

        public void OnNext(string eventId, GameEventsArgs gameEventArgs)
        {
            ProcessEvent(eventId, gameEventArgs);
        }

        /// <summary>
        /// Subscribes this observer to the event and stores callbackMethod, an EventHandlerDelegate,
        /// as a handler of its ID.
        /// </summary>
        public void AddEventHandler(string eventID, IGameEventObserverble observerbleObject, System.Delegate callbackMethod)
        {
            observerbleObject.Subscribe(this, eventID);
            AddEventHandler(eventID, (EventHandlerDelegate)callbackMethod);
        }
    }
}
