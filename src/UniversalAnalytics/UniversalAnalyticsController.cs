/*
 * Forwards game events to an analytics module. Awake resolves the event manager and the analytics
 * module. Start, which runs after Awake, subscribes this observer under the id "*" and then marks
 * it initialized. OnNext looks the event id up in a static map. Mapped ids run their handlers; the
 * two successPurchasing ids send a purchase record. Any other id is sent through TrackEvent with
 * every argument converted to a string.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Assets.Modules.utils.singletone;
using UnityUtils.GameEventModule;

namespace UniversalAnalytics
{
    public class UniversalAnalyticsController : MonoBehaviour, IGameEventObserver
    {
        private bool initialized = false;

        /// <summary>
        /// Handlers are static, so the analytics instance is passed to them explicitly.
        /// </summary>
        private delegate void EventHandler(IUniversalAnalytics analytics, string eventId, GameEventsArgs eventArgs);
        /// <summary>
        /// Shared by all instances; a key matches only an exactly equal event id.
        /// </summary>
        private static Dictionary<string, List<EventHandler>> eventMap = new Dictionary<string, List<EventHandler>>()
        {
            {
                "UnibillProvider.successPurchasing",    new List<EventHandler>() { SuccessPurchaseTracking }
            },
            {
                "TestBillingProvider.successPurchasing",    new List<EventHandler>() { SuccessPurchaseTracking }
            }
        };

        public bool Initialized
        {
            get { return initialized; }
        }

        private GameEventManager eventManager;
        private IUniversalAnalytics analytics;
        private void Awake()
        {
            eventManager = ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager;
            analytics = ComponentProvider.GetProviderComponent(typeof(UniversalAnalyticsModule)) as UniversalAnalyticsModule;
        }

        private void Start()
        {
            eventManager.Subscribe(this, "*");

            // Initialized becomes true only after the subscription call returns.
            initialized = true;
        }

        public void OnCompleted(string eventId)
        {
            return;
        }

        public void OnNext(string eventId, GameEventsArgs gameEventArgs)
        {
            List<EventHandler> eventHandlers;
            
            // A mapped id skips default tracking entirely; its handlers run in list order.
            if(eventMap.TryGetValue(eventId, out eventHandlers))
            {
                // The null-conditional guards a map entry whose list is null.
                eventHandlers?.ForEach(delegate (EventHandler eh)
                {
                    eh(analytics, eventId, gameEventArgs);
                });
            }
            else
            {
                DefaultEventHandlerOnTrackEvent(analytics, eventId, gameEventArgs);
            }
        }

        public void OnError(GameEventsArgs gameEventArgs)
        {
            return;
        }

        private static void SuccessPurchaseTracking(IUniversalAnalytics analytics, string eventId, GameEventsArgs eventArgs)
        {
            // Only productName is checked for null and becomes an empty string; every other
            // argument is converted with ToString directly.
            Dictionary<string, string> tranparms = new Dictionary<string, string>(6);
            tranparms.Add("realPriceValue", eventArgs.GetArg("realPriceValue").ToString());
            tranparms.Add("realPriceCurrency", eventArgs.GetArg("realPriceCurrency").ToString());
            tranparms.Add("transactionId", eventArgs.GetArg("transactionId").ToString());
            tranparms.Add("reciept", eventArgs.GetArg("reciept").ToString());
            tranparms.Add("originalPurchaseJson", eventArgs.GetArg("originalPurchaseJson").ToString());
            tranparms.Add("productId", eventArgs.GetArg("productId").ToString());
            object productName = eventArgs.GetArg("productName");
            tranparms.Add("productName", productName == null ? string.Empty : productName.ToString());
            analytics.TrackPurchase(tranparms);
        }

        private static void DefaultEventHandlerOnTrackEvent(IUniversalAnalytics analytics, string eventId, GameEventsArgs eventArgs)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // Every argument key is copied with its value as a string, and TrackEvent receives 0
            // as the third argument.
            foreach(string parKey in eventArgs.args.Keys)
            {
                parameters.Add(parKey, eventArgs.GetArg(parKey).ToString());
            }

            analytics.TrackEvent(eventId, parameters, 0);
        }
    }
}
