/*
 * Observer contracts for string-keyed game events. Observables subscribe and unsubscribe observers
 * per event id and notify them with arguments. Observers receive per-event callbacks, and
 * processors handle single events.
 */
namespace UnityUtils.GameEventModule
{
  public interface IGameEventObserverble
  {
    void Subscribe(IGameEventObserver observer, string eventId);

    void Unsubscribe(IGameEventObserver observer, string eventId);

    void Notify(string eventId, GameEventsArgs gameEventArgs, bool doNotNotifyMyself);
  }

  public interface IGameEventObserver
  {
    void OnCompleted(string eventId);

    void OnNext(string eventId, GameEventsArgs gameEventArgs);

    void OnError(GameEventsArgs gameEventArgs);
  }

  public interface IGameEventProcessor
  {
    void ProcessEvent(string eventId, GameEventsArgs eventArgs);
  }
}
