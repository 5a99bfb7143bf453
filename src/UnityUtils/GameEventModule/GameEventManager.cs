using System;
using System.Collections.Generic;
using System.Linq;
using Assets.modules.utils;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace UnityUtils.GameEventModule {

    /// <summary>
    /// This is the main class to work with the events.
    /// </summary>
    public class GameEventManager : MonoBehaviour, IGameEventObserverble {

        /// <summary>
        /// Set while NotifyInternal drains the queue. A Notify from inside an observer only
        /// enqueues, so one loop delivers events in order instead of recursing.
        /// </summary>
        private bool notificationInProgress;

        /// <summary>
        /// If you need to subscribe on some game event you should use this
        /// key
        /// </summary>
        public const string ALL_EVENTS = "*";

        /// <summary>
        /// Key is an event id or ALL_EVENTS. A HashSet means subscribing the same observer twice
        /// gives one delivery.
        /// </summary>
        private Dictionary<string, HashSet<IGameEventObserver>> _observers = new Dictionary<string, HashSet<IGameEventObserver>>();

        private EventsContainer _eventContainer = new EventsContainer();

        private Queue<QueueEventParams> eventQueue = new Queue<QueueEventParams>();
        private List<IGameEventProcessor> eventProcessors = new List<IGameEventProcessor>();

        private class QueueEventParams {
            public string eventId;
            public GameEventsArgs gameEventArgs;
            public bool doNotNotifyMyself;

            public QueueEventParams(string eventId, GameEventsArgs gameEventArgs, bool doNotNotifyMyself) {
                this.eventId = eventId;
                this.gameEventArgs = gameEventArgs;
                this.doNotNotifyMyself = doNotNotifyMyself;
            }
        }

        /// <summary>
        /// With no id given the observer gets every event. The id is registered first so later
        /// lookups by name find it.
        /// </summary>
        public void Subscribe(IGameEventObserver observer, string eventId = ALL_EVENTS) {
            RegisterGameEvent(eventId);

            HashSet<IGameEventObserver> observers;
            if (_observers.TryGetValue(eventId, out observers)) {
                observers.Add(observer);
            } else {
                observers = new HashSet<IGameEventObserver>();
                observers.Add(observer);
                _observers.Add(eventId, observers);
            }
        }

        /// <summary>
        /// Unknown ids are ignored. Empty sets stay in the dictionary.
        /// </summary>
        public void Unsubscribe(IGameEventObserver observer, string eventId) {
            HashSet<IGameEventObserver> observers;

            if (!_observers.TryGetValue(eventId, out observers))
                return;

            observers.Remove(observer);
        }

        /// <summary>
        /// Notify all the subscribed observers about an event.
        /// </summary>
        /// <param name="eventId">Unique identifier of the game event</param>
        /// <param name="gameEventArgs">A set of information which can be usefull for reciever</param>
        /// <param name="doNotNotifyMyself">Should we notify the sender (if any) about his event? This will be helpful
        /// when the observer and the observable are the same object</param>
        public void Notify(string eventId, GameEventsArgs gameEventArgs = null, bool doNotNotifyMyself = false) {
            // The event is queued before the check, so a nested call is delivered later by the
            // loop that is already running.
            eventQueue.Enqueue(new QueueEventParams(eventId, gameEventArgs, doNotNotifyMyself));
            if (!notificationInProgress) {
                NotifyInternal();
            }           
        }        

        /// <summary>
        /// Register new event in the manager. If the event was already created
        /// the method just returns the event id.
        /// </summary>
        public string RegisterGameEvent(string eventID) {            

            return _eventContainer.CreateEvent(eventID, true);
        }

        public bool GetEventByName(string eventID) {
            
            return _eventContainer.CheckEventExists(eventID);
        }

        public void RegisterEventProcessor(IGameEventProcessor p) {
            eventProcessors.Add(p);
        }

        /// <summary>
        /// For each queued event, processors run first, then the union of wildcard and specific
        /// observers, so an observer subscribed both ways is told once.
        /// </summary>
        private void NotifyInternal() {

            notificationInProgress = true;
            while (eventQueue.Count > 0) {                
                QueueEventParams queueEventParams = eventQueue.Dequeue();
                
                var eventId = queueEventParams.eventId;
                var gameEventArgs = queueEventParams.gameEventArgs;
                var doNotNotifyMyself = queueEventParams.doNotNotifyMyself;

                if (eventProcessors != null) {
                    for (int i = 0; i < eventProcessors.Count; i++) {
                        try {
                            eventProcessors[i].ProcessEvent(eventId, gameEventArgs);
                        }
                        catch (Exception) { }
                    }
                }

                var notificationList = new HashSet<IGameEventObserver>();
                if (this._observers.ContainsKey(ALL_EVENTS)) {
                    // The sets are copied before delivery, so observers can subscribe or
                    // unsubscribe inside OnNext without breaking the loop.
                    var allEventObeservers = CollectionUtils.ToList(this._observers[ALL_EVENTS]);
                    for (int i = 0; i < allEventObeservers.Count; i++) {
                        var allEventListener = allEventObeservers[i] as IGameEventObserver;
                        notificationList.Add(allEventListener);
                    }
                }

                if (this._observers.ContainsKey(eventId)) {
                    var specificEventListeners = CollectionUtils.ToList(this._observers[eventId]);

                    for (int i = 0; i < specificEventListeners.Count; i++) {
                        var specificEventListener = specificEventListeners[i] as IGameEventObserver;
                        notificationList.Add(specificEventListener);
                    }
                }

                // The sender is left out only when it is itself an observer and doNotNotifyMyself
                // is set.
                if (doNotNotifyMyself && gameEventArgs != null && gameEventArgs.Sernder != null) {
                    var observer = gameEventArgs.Sernder as IGameEventObserver;
                    if (observer != null) {
                        notificationList.Remove(observer);
                    }
                }

                foreach (var item in notificationList) {
                    // Exceptions from an observer are swallowed so the remaining observers still
                    // run and notificationInProgress is reset afterwards.
                    try {
                        item.OnNext(eventId, gameEventArgs);
                    }
                    catch (Exception) { }
                }
            }
            // Exceptions from processors and observers are swallowed, so this line is always
            // reached and later Notify calls deliver again.
            notificationInProgress = false;
        }
    }
}
