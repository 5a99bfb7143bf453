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
        /// Only subscribes this observer; callbackMethod is not stored.
        /// </summary>
        public void AddEventHandler(string eventID, IGameEventObserverble observerbleObject, System.Delegate callbackMethod)
        {
            observerbleObject.Subscribe(this, eventID);
        }
    }
}
