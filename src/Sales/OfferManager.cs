/*
 * Runs a chain of timed sales offers. Offer models and per-user offer state come from the model
 * manager and user-data manager, which are looked up through ComponentProvider on every access.
 * Init runs once both managers are loaded. It cleans up offers, tries to leave one offer active or
 * planned, and starts timers for active and upcoming offers. When a timer fires, the offer either
 * becomes showable through OfferCanBeShown or finishes. Finishing writes user-data modifications,
 * plans follow-up offers through link conditions, sends game events and OfferFinished, and starts
 * timers for newly planned offers. A server sync tears this down and runs it again.
 */
using System;
using System.Collections.Generic;
using Assets.Modules;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityUtils.GameEventModule;

namespace Sales
{
    /// <summary>
    /// Holds display, timer and lock bookkeeping in memory only. Offer progress itself lives in
    /// OfferUserData and changes only through applayUDModification(s) calls.
    /// </summary>
    public class OfferManager
    {
        /// <summary>
        /// The EVENT_NAME constants are registered with GameEventManager and then notified. The ARG
        /// constants are the keys set on the GameEventsArgs sent with them.
        /// </summary>
        public const string OFFER_BECAME_ACTIVE_EVENT_NAME = "Offer.Activated";
        public const string OFFER_SHOWN_EVENT_NAME = "Offer.Shown";
        public const string OFFER_FINISHED_EVENT_NAME = "Offer.Finished";
        public const string OFFER_BUTTON_CLICKED_EVENT_NAME = "Offer.ButtonClicked";
        public const string OFFER_NAME_ARG = "offerName";
        public const string OFFER_START_TIME_ARG = "startTime";
        public const string OFFER_EXPIRATION_TIME_ARG = "expirationTime";
        public const string OFFER_FINISH_TIME_ARG = "finishTime";
        public const string OFFER_DISPLAY_NAME_ARG = "displayName";
        public const string OFFER_BUTTON_NAME_ARG = "buttonName";

        /// <summary>
        /// Changed and iterated under a lock on this list in RegisterOfferController,
        /// UnregisterOfferController and OnServerSyncCompleted.
        /// </summary>
        private List<IOfferController> offerControllers = new List<IOfferController>();
        /// <summary>
        /// Offers whose expiration is held back. OnOfferExpired returns early for them and leaves
        /// their timer registered, and UnlockOfferExpiration checks the state again.
        /// </summary>
        private HashSet<OfferModel> lockedOffers = new HashSet<OfferModel>();
        /// <summary>
        /// Keeps at most one display per offer. A later RegisterDisplay for the same offer replaces
        /// the earlier entry after logging it.
        /// </summary>
        private Dictionary<OfferModel, IOfferDisplay> offerDisplays = new Dictionary<OfferModel, IOfferDisplay>();
        /// <summary>
        /// CreateOfferTimer and RemoveOfferTimer update this map together with offerByTimer, so the
        /// two always mirror each other.
        /// </summary>
        private Dictionary<OfferModel, OfferTimer> timerByOffer = new Dictionary<OfferModel, OfferTimer>();
        /// <summary>
        /// Reverse lookup for OnOfferTimerTimedOut, whose TimedOut callback receives only the
        /// timer.
        /// </summary>
        private Dictionary<OfferTimer, OfferModel> offerByTimer = new Dictionary<OfferTimer, OfferModel>();

        /// <summary>
        /// Raised with the OfferModel when an upcoming offer's wait ends. The offer becomes active
        /// only when a listener later calls OnOfferBecameActive.
        /// </summary>
        public event Action<object> OfferCanBeShown;
        /// <summary>
        /// Raised with the OfferModel at the end of FinishOffer, after its user data has been
        /// updated and the Finished game event has been sent.
        /// </summary>
        public event Action<object> OfferFinished;

        public int ActiveDisplaysCount
        {
            get { return offerDisplays.Count; }
        }

        /// <summary>
        /// Looked up on every access and may be null. The properties below fall back to null when
        /// it is missing.
        /// </summary>
        private AbstractGEManager GEManager
        {
            get { return ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager; }
        }

        private AbstractGEModelManager ModelManager
        {
            get
            {
                var geManager = GEManager;
                if (geManager == null)
                {
                    return null;
                }

                return geManager.getModelManager();
            }
        }

        private AbstractGEUserDataManager UDManager
        {
            get
            {
                var geManager = GEManager;
                if (geManager == null)
                {
                    return null;
                }

                return geManager.getUserDataManager();
            }
        }

        private GameEventManager EventManager
        {
            get { return ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager; }
        }

        /// <summary>
        /// Every state check and timer length compares against this value. A method that needs one
        /// consistent instant reads it once into a local.
        /// </summary>
        private int CurrentTimeStamp
        {
            get
            {
                return global::Assets.modules.utils.TimeUtils.GetUnixTimeStamp();
            }
        }

        /// <summary>
        /// Init runs here only if both managers are already loaded. Otherwise the constructor
        /// subscribes and OnGEManagerLoaded calls Init later. If GEManager is missing, nothing is
        /// set up at all.
        /// </summary>
        public OfferManager()
        {
            var geManager = GEManager;
            var modelManager = ModelManager;
            var udManager = UDManager;
            if (geManager == null)
            {
                DebugConsole.Log("Grand obosrams, geManager is null");
                return;
            }

            if (modelManager == null || !modelManager.IsLoaded || udManager == null || !udManager.IsLoaded)
            {
                geManager.loadingEventHandler += OnGEManagerLoaded;
                return;
            }

            Init();
        }

        /// <summary>
        /// Returns null without a model manager. State is judged against one timestamp, so every
        /// offer is compared at the same instant. The result is in reverse of getModels order: for
        /// example, models [X, Y, Z] that all match come back as [Z, Y, X].
        /// </summary>
        public List<OfferModel> GetOffers(OfferUserData.OfferState offerState)
        {
            var modelManager = ModelManager;
            if (modelManager == null)
            {
                return null;
            }

            List<OfferModel> res = new List<OfferModel>();
            int currentTimeStamp = CurrentTimeStamp;
            List<GEModel> models = modelManager.getModels(typeof(OfferModel));
            for (int i = models.Count - 1; i >= 0; i--)
            {
                OfferModel offer = models[i] as OfferModel;
                OfferUserData udData = offer.UserData as OfferUserData;
                if (udData.GetOfferState(currentTimeStamp) == offerState)
                {
                    res.Add(offer);
                }
            }

            return res;
        }

        public OfferModel GetOffer(string offerName)
        {
            var modelManager = ModelManager;
            if (modelManager == null)
            {
                return null;
            }

            return modelManager.getModelByName(typeof(OfferModel), offerName) as OfferModel;
        }

        // Block expiration of the offer untill UnlockOfferExpiration will be called
        public void LockOfferExpiration(OfferModel offerModel)
        {
            lockedOffers.Add(offerModel);
        }

        /// <summary>
        /// A timer that fired while the offer was locked left it unfinished. If the offer is
        /// expired by now, it is finished here instead.
        /// </summary>
        public void UnlockOfferExpiration(OfferModel offerModel)
        {
            lockedOffers.Remove(offerModel);
            OfferUserData offerUserData = offerModel.UserData as OfferUserData;
            if (offerUserData.GetOfferState(CurrentTimeStamp) == OfferUserData.OfferState.expired)
            {
                OnOfferExpired(offerModel);
            }
        }

        /// <summary>
        /// The offer's timer is created only after the modifications are applied. CreateOfferTimer
        /// reads the state, and while the offer is still shouldBeStarted it would create no timer.
        /// The expiration time in the event is also read after the modifications are applied.
        /// </summary>
        public void OnOfferBecameActive(OfferModel offerModel, int startedTimeStamp)
        {
            var udManager = UDManager;
            if (udManager == null)
            {
                return;
            }

            var udData = offerModel.UserData as OfferUserData;
            udManager.applayUDModifications(udData.CreateOnBecameActiveModifications(startedTimeStamp), true);

            var eventManager = EventManager;
            if (eventManager != null)
            {
                GameEventsArgs args = new GameEventsArgs();
                args.SetArg(OFFER_NAME_ARG, offerModel.Name);
                args.SetArg(OFFER_START_TIME_ARG, startedTimeStamp);
                args.SetArg(OFFER_EXPIRATION_TIME_ARG, (offerModel.UserData as OfferUserData).ExpirationTime);
                eventManager.Notify(eventManager.RegisterGameEvent(OFFER_BECAME_ACTIVE_EVENT_NAME), args);
            }

            CreateOfferTimer(offerModel);
        }

        /// <summary>
        /// Null when the offer is neither active nor upcoming, or when its timer has already been
        /// removed.
        /// </summary>
        public OfferTimer GetOfferTimer(OfferModel offerModel)
        {
            if (timerByOffer.ContainsKey(offerModel))
            {
                return timerByOffer[offerModel];
            }

            return null;
        }

        public OfferUserData.OfferState GetOfferState(OfferModel offerModel)
        {
            return (offerModel.UserData as OfferUserData).GetOfferState(CurrentTimeStamp);
        }

        /// <summary>
        /// Sends the Shown event each time a display registers, including when it replaces an
        /// existing display for the same offer.
        /// </summary>
        public void RegisterDisplay(IOfferDisplay display)
        {
            OfferModel offer = display.Offer;
            if (offerDisplays.ContainsKey(offer) && offerDisplays[offer] != null)
            {
                DebugConsole.Log("There is already display " + offerDisplays[offer].DisplayName + " for offer " + offer.Name);
            }

            offerDisplays[offer] = display;
            var eventManager = EventManager;
            if (eventManager != null)
            {
                OfferUserData udData = offer.UserData as OfferUserData;
                GameEventsArgs args = new GameEventsArgs();
                args.SetArg(OFFER_NAME_ARG, offer.Name);
                args.SetArg(OFFER_DISPLAY_NAME_ARG, display.DisplayName);
                args.SetArg(OFFER_START_TIME_ARG, udData.StartTime);
                args.SetArg(OFFER_EXPIRATION_TIME_ARG, udData.ExpirationTime);
                eventManager.Notify(eventManager.RegisterGameEvent(OFFER_SHOWN_EVENT_NAME), args);
            }
        }

        /// <summary>
        /// A purchase reported by the display while the offer is still active finishes the offer
        /// now. Without a purchase the offer stays active and its timer keeps running until
        /// expiration.
        /// </summary>
        public void UnregisterDisplay(IOfferDisplay display)
        {
            if (!offerDisplays.ContainsKey(display.Offer))
            {
                DebugConsole.Log("OfferManager doesnt know display " + display.DisplayName);
                return;
            }

            offerDisplays.Remove(display.Offer);
            OfferUserData udData = display.Offer.UserData as OfferUserData;
            if (udData.GetOfferState(CurrentTimeStamp) == OfferUserData.OfferState.active)
            {
                var boughtInfo = display.GetBoughtInfo();
                if (boughtInfo != null && boughtInfo.WasBought)
                {
                    FinishOfferAndCreateNextTimers(boughtInfo);
                }
            }
        }

        /// <summary>
        /// Holds the same lock as OnServerSyncCompleted, so a controller can't be added or
        /// initialized halfway through a resync.
        /// </summary>
        public void RegisterOfferController(IOfferController offerController)
        {
            lock (offerControllers)
            {
                offerControllers.Add(offerController);
                offerController.InitOfferController();
            }
        }

        public void UnregisterOfferController(IOfferController offerController)
        {
            lock (offerControllers)
            {
                offerControllers.Remove(offerController);
                offerController.DeinitOfferController();
            }
        }

        /// <summary>
        /// Finishes the offer from the given purchase info and then starts timers for whatever
        /// offers that planned.
        /// </summary>
        public void OnOfferBought(BoughtOfferInfo boughtInfo)
        {
            FinishOfferAndCreateNextTimers(boughtInfo);
        }

        /// <summary>
        /// The popup is set up with the offer before the caller's onOpen runs. An aborted open is
        /// logged and the prefab name is passed on to onAbort.
        /// </summary>
        public void ShowOfferPopup(OfferModel offerModel, Action<Popup> onOpen = null, Action<Popup> onClose = null, Action<string> onAbort = null)
        {
            PopupManager.Instance.OpenPopup(
                offerModel.PopupNameFull,
                popup =>
                {
                    (popup as IOfferPopup).Setup(offerModel);
                    if (onOpen != null)
                    {
                        onOpen(popup);
                    }
                },
                onClose,
                popupPrefabName =>
                {
                    DebugConsole.Log("OfferPopup opening was aborted " + popupPrefabName + " for offer " + offerModel.Name);
                    if (onAbort != null)
                    {
                        onAbort(popupPrefabName);
                    }
                });
        }

        /// <summary>
        /// Undoes the subscriptions first so that no sync or loading callback re-initializes offers
        /// during teardown. It then releases controllers, locks, displays and timers, and clears
        /// the ComponentProvider registration.
        /// </summary>
        public void Deinit()
        {
            var geManager = GEManager;
            if (geManager != null)
            {
                geManager.loadingEventHandler -= OnGEManagerLoaded;
            }

            var udManager = UDManager;
            if (udManager != null)
            {
                udManager.ModificationsFromServerSynced -= OnServerSyncCompleted;
            }

            // Walking backwards still visits every remaining controller if a call removes its own
            // entry from offerControllers.
            for (int i = offerControllers.Count - 1; i >= 0; i--)
            {
                offerControllers[i].UnregisterOfferController();
            }

            lockedOffers.Clear();

            // The values are copied because CloseDisplay can change offerDisplays, for example
            // through UnregisterDisplay, and enumerating a Dictionary while it changes throws.
            foreach (var display in new List<IOfferDisplay>(offerDisplays.Values))
            {
                display.CloseDisplay();
            }

            // The keys are copied because RemoveOfferTimer removes entries from timerByOffer.
            foreach (var offerModel in new List<OfferModel>(timerByOffer.Keys))
            {
                RemoveOfferTimer(offerModel);
            }

            ComponentProvider.RegisterComponent(typeof(OfferManager), null);
        }

        /// <summary>
        /// Unsubscribes before Init, so later loading events can't run initialization again.
        /// </summary>
        private void OnGEManagerLoaded(object sender, AbstractGEManager.LoadingEventArgs e)
        {
            if (e.state == AbstractGEManager.LoadingEventArgs.LoadingState.complete)
            {
                (sender as AbstractGEManager).loadingEventHandler -= OnGEManagerLoaded;
                Init();
            }
        }

        /// <summary>
        /// Subscribes to server syncs before InitOffers, so each sync can rebuild offers and timers
        /// from the synced data.
        /// </summary>
        private void Init()
        {
            var udManager = UDManager;
            if (udManager == null)
            {
                return;
            }

            udManager.ModificationsFromServerSynced += OnServerSyncCompleted;
            InitOffers();
        }

        /// <summary>
        /// CheckOffers runs before CreateTimers so timers are created only for the states left
        /// after cleanup.
        /// </summary>
        private void InitOffers()
        {
            var modelManager = ModelManager;
            if (modelManager == null)
            {
                return;
            }

            CheckOffers();
            CreateTimers();
        }

        /// <summary>
        /// Expired offers are finished before counting, so they aren't counted. With zero active or
        /// planned offers a new one is chosen. With two or more, for example 2 active and 1
        /// soonToBeStarted, only one is kept. Exactly one is left as it is.
        /// </summary>
        private void CheckOffers()
        {
            int currentTimeStamp = CurrentTimeStamp;
            TryFixBrokenOffers();
            FinishExpiredOffers();
            List<OfferModel> activeOffers = GetOffers(OfferUserData.OfferState.active);
            List<OfferModel> shouldBeStartedOffers = GetOffers(OfferUserData.OfferState.shouldBeStarted);
            List<OfferModel> soonToBeStartedOffers = GetOffers(OfferUserData.OfferState.soonToBeStarted);
            int activeOrPlannedCount = activeOffers.Count + shouldBeStartedOffers.Count + soonToBeStartedOffers.Count;
            if (activeOrPlannedCount == 0)
            {
                ResolveStuckedOffers();
            }
            else if (activeOrPlannedCount > 1)
            {
                LeaveOnlyOneOfferActiveOrPlanned(activeOffers, shouldBeStartedOffers, soonToBeStartedOffers);
            }
        }

        /// <summary>
        /// Only logs each offer in the somethingWrong state together with its counters and times.
        /// No state is changed.
        /// </summary>
        private void TryFixBrokenOffers()
        {
            List<OfferModel> brokenOffers = GetOffers(OfferUserData.OfferState.somethingWrong);
            for (int i = 0; i < brokenOffers.Count; i++)
            {
                OfferModel offer = brokenOffers[i];
                OfferUserData offerUserData = offer.UserData as OfferUserData;
                string log = "Offer is broken " + offer.name + ", offered: " + offerUserData.TimesOffered + ", bought: " + offerUserData.TimesBought + ", nextStartTime: " + offerUserData.NextStartTime + ", startTime: " + offerUserData.StartTime + ", finishedTime: " + offerUserData.FinishedTime + ", expirationTime: " + offerUserData.ExpirationTime;
                DebugConsole.Log(log);
            }
        }

        /// <summary>
        /// The info is built from the offer alone, so FinishOffer takes the bought or expired
        /// branch according to that info's WasBought.
        /// </summary>
        private void FinishExpiredOffers()
        {
            List<OfferModel> expiredOffers = GetOffers(OfferUserData.OfferState.expired);
            for (int i = 0; i < expiredOffers.Count; i++)
            {
                BoughtOfferInfo info = new BoughtOfferInfo(expiredOffers[i]);
                FinishOffer(info);
            }
        }

        /// <summary>
        /// Keeps the offer whose run would end latest. Active offers use ExpirationTime; planned
        /// ones use NextStartTime plus duration. Example: active A expires at 1000 and planned B
        /// starts at 900 with duration 300, so B's end is 1200. B is kept and A is finished.
        /// Because the comparison is strict, a tie keeps the offer found first.
        /// </summary>
        private void LeaveOnlyOneOfferActiveOrPlanned(List<OfferModel> activeOffers, List<OfferModel> shouldBeStartedOffers, List<OfferModel> soonToBeStartedOffers)
        {
            int lastPossibleExpirationTime = 0;
            OfferModel latestPossibleOffer = null;
            for (int i = activeOffers.Count - 1; i >= 0; i--)
            {
                OfferModel offerModel = activeOffers[i];
                OfferUserData udData = offerModel.UserData as OfferUserData;
                int expirationTime = udData.ExpirationTime;

                if (expirationTime > lastPossibleExpirationTime)
                {
                    lastPossibleExpirationTime = expirationTime;
                    latestPossibleOffer = offerModel;
                }
            }

            for (int i = shouldBeStartedOffers.Count - 1; i >= 0; i--)
            {
                OfferModel offerModel = shouldBeStartedOffers[i];
                OfferUserData udData = offerModel.UserData as OfferUserData;
                int expirationTime = udData.NextStartTime + offerModel.duration;

                if (expirationTime > lastPossibleExpirationTime)
                {
                    lastPossibleExpirationTime = expirationTime;
                    latestPossibleOffer = offerModel;
                }
            }

            for (int i = soonToBeStartedOffers.Count - 1; i >= 0; i--)
            {
                OfferModel offerModel = soonToBeStartedOffers[i];
                OfferUserData udData = offerModel.UserData as OfferUserData;
                int expirationTime = udData.NextStartTime + offerModel.duration;

                if (expirationTime > lastPossibleExpirationTime)
                {
                    lastPossibleExpirationTime = expirationTime;
                    latestPossibleOffer = offerModel;
                }
            }

            // Only reached when every computed end time is 0 or less.
            if (latestPossibleOffer == null)
            {
                DebugConsole.Log(new Exception("All active or planned offers have bad expiration or possibleExpiration time"));
                return;
            }

            List<UDModification> modifications = new List<UDModification>();
            int currentTimeStamp = CurrentTimeStamp;
            for (int i = activeOffers.Count - 1; i >= 0; i--)
            {
                if (activeOffers[i] == latestPossibleOffer)
                {
                    continue;
                }

                OfferUserData offerUserData = activeOffers[i].UserData as OfferUserData;
                int expirationTime = offerUserData.ExpirationTime;
                // The finish time is capped at the expiration: at time 1100, an offer that expired
                // at 1000 is recorded as finished at 1000.
                modifications.Add(offerUserData.CreateFinishedModification(currentTimeStamp <= expirationTime ? currentTimeStamp : expirationTime));
            }

            for (int i = shouldBeStartedOffers.Count - 1; i >= 0; i--)
            {
                if (shouldBeStartedOffers[i] == latestPossibleOffer)
                {
                    continue;
                }

                OfferUserData offerUserData = shouldBeStartedOffers[i].UserData as OfferUserData;
                modifications.AddRange(offerUserData.CreateFinishedPlannedModification());
            }

            for (int i = soonToBeStartedOffers.Count - 1; i >= 0; i--)
            {
                if (soonToBeStartedOffers[i] == latestPossibleOffer)
                {
                    continue;
                }

                OfferUserData offerUserData = soonToBeStartedOffers[i].UserData as OfferUserData;
                modifications.AddRange(offerUserData.CreateFinishedPlannedModification());
            }

            var udManager = UDManager;
            // All the finishing changes are applied in one batch call.
            udManager.applayUDModifications(modifications, true);
        }

        /// <summary>
        /// Runs when nothing is active or planned. It takes the inactive offer with the largest
        /// positive NextStartTime and follows one of its links whose OfferBoughtLinkCondition has
        /// isBought false. If no such offer exists, it starts from an inactive entry offer instead.
        /// </summary>
        private void ResolveStuckedOffers()
        {
            int lastValidNextStartTime = 0;
            OfferModel latestValidNextOffer = null;
            OfferModel desirableNext = null;
            List<OfferModel> inactiveOffers = GetOffers(OfferUserData.OfferState.inactive);
            for (int i = inactiveOffers.Count - 1; i >= 0; i--)
            {
                OfferModel offerModel = inactiveOffers[i];
                OfferUserData udData = offerModel.UserData as OfferUserData;
                int nextStartTime = udData.NextStartTime;
                if (nextStartTime > lastValidNextStartTime)
                {
                    latestValidNextOffer = offerModel;
                    lastValidNextStartTime = nextStartTime;
                }
            }

            if (latestValidNextOffer == null)
            {
                for (int i = inactiveOffers.Count - 1; i >= 0; i--)
                {
                    OfferModel offerModel = inactiveOffers[i];
                    OfferUserData udData = offerModel.UserData as OfferUserData;
                    int nextStartTime = udData.NextStartTime;
                    if (nextStartTime > lastValidNextStartTime)
                    {
                        latestValidNextOffer = offerModel;
                        lastValidNextStartTime = nextStartTime;
                    }
                }
            }

            if (latestValidNextOffer != null)
            {
                // The break only leaves the inner loop. Later links keep being checked, so the
                // last link with a qualifying condition decides desirableNext.
                for (int i = 0; i < latestValidNextOffer.links.Length; i++)
                {
                    for (int j = 0; j < latestValidNextOffer.links[i].conditions.Length; j++)
                    {
                        if (!(latestValidNextOffer.links[i].conditions[j] is OfferBoughtLinkCondition))
                        {
                            continue;
                        }

                        if ((latestValidNextOffer.links[i].conditions[j] as OfferBoughtLinkCondition).isBought)
                        {
                            continue;
                        }

                        if (latestValidNextOffer.links[i].nextOfferModel == null)
                        {
                            continue;
                        }

                        desirableNext = latestValidNextOffer.links[i].nextOfferModel;
                        break;
                    }
                }

                if (desirableNext == null)
                {
                    DebugConsole.Log(new Exception("Failed to get next offer of offer " + latestValidNextOffer.Name));
                    return;
                }
            }
            else
            {
                // GetOffers reversed the model order, so walking backwards finds the entry offer
                // that comes first in getModels order.
                for (int i = inactiveOffers.Count - 1; i >= 0; i--)
                {
                    OfferModel offerModel = inactiveOffers[i];
                    if (offerModel.isEntry)
                    {
                        desirableNext = offerModel;
                        break;
                    }
                }

                if (desirableNext == null)
                {
                    DebugConsole.Log("Failed to get any offer to start with");
                    return;
                }
            }

            var udManager = UDManager;
            // The chosen offer becomes the next valid one from the current time.
            udManager.applayUDModification((desirableNext.UserData as OfferUserData).CreateOnBecameNextValidModification(CurrentTimeStamp), true);
        }

        /// <summary>
        /// Tries every offer model. CreateOfferTimer skips any offer that isn't active or
        /// soonToBeStarted.
        /// </summary>
        private void CreateTimers()
        {
            var modelManager = ModelManager;
            if (modelManager == null)
            {
                return;
            }

            List<GEModel> offers = modelManager.getModels(typeof(OfferModel));
            for (int i = offers.Count - 1; i >= 0; i--)
            {
                CreateOfferTimer(offers[i] as OfferModel);
            }
        }

        /// <summary>
        /// An active offer counts down to ExpirationTime and a soonToBeStarted offer counts down to
        /// NextStartTime. Example: at time 1000 with NextStartTime 1300, the timer starts with 300.
        /// An offer that already has a timer gets that timer back and it isn't restarted.
        /// </summary>
        private OfferTimer CreateOfferTimer(OfferModel offerModel)
        {
            OfferUserData udData = offerModel.UserData as OfferUserData;
            OfferUserData.OfferState offerState = udData.GetOfferState(CurrentTimeStamp);
            if (offerState != OfferUserData.OfferState.active && offerState != OfferUserData.OfferState.soonToBeStarted)
            {
                return null;
            }

            if (timerByOffer.ContainsKey(offerModel))
            {
                DebugConsole.Log("Offer " + offerModel.Name + " already has timer");
                return timerByOffer[offerModel];
            }

            // Both maps are filled and the handler is attached before Start, so
            // OnOfferTimerTimedOut can resolve the offer whenever TimedOut is raised.
            OfferTimer offerTimer = new OfferTimer();
            timerByOffer[offerModel] = offerTimer;
            offerByTimer[offerTimer] = offerModel;
            offerTimer.TimedOut += OnOfferTimerTimedOut;
            switch (offerState)
            {
                case OfferUserData.OfferState.active:
                    offerTimer.Start(udData.ExpirationTime - CurrentTimeStamp);
                    break;
                case OfferUserData.OfferState.soonToBeStarted:
                    offerTimer.Start(udData.NextStartTime - CurrentTimeStamp);
                    break;
            }

            return offerTimer;
        }

        /// <summary>
        /// Stops the countdown and detaches the handler before dropping both map entries, so a
        /// removed timer can't call back into the manager.
        /// </summary>
        private void RemoveOfferTimer(OfferModel offerModel)
        {
            if (!timerByOffer.ContainsKey(offerModel))
            {
                DebugConsole.Log("OfferManager doesnt know timer for offer " + offerModel.Name);
                return;
            }

            var offerTimer = timerByOffer[offerModel];
            offerTimer.EndCount();
            offerTimer.TimedOut -= OnOfferTimerTimedOut;
            timerByOffer.Remove(offerModel);
            offerByTimer.Remove(offerTimer);
        }

        /// <summary>
        /// The state is checked again when the timer fires. A soonToBeStarted timer should find
        /// shouldBeStarted, and an active timer should find expired. In any other state the event
        /// is only logged and the timer stays registered.
        /// </summary>
        private void OnOfferTimerTimedOut(OfferTimer offerTimer)
        {
            if (!offerByTimer.ContainsKey(offerTimer))
            {
                DebugConsole.Log("OfferManager doesnt know this timer");
                return;
            }

            OfferModel offerModel = offerByTimer[offerTimer];
            OfferUserData.OfferState offerState = (offerModel.UserData as OfferUserData).GetOfferState(CurrentTimeStamp);
            switch (offerState)
            {
                case OfferUserData.OfferState.shouldBeStarted:
                    OnOfferWaitingCompleted(offerModel);
                    break;
                case OfferUserData.OfferState.expired:
                    OnOfferExpired(offerModel);
                    break;
                default:
                    DebugConsole.Log("Offer state is not valid for timeOut " + offerModel.Name + " " + offerState);
                    break;
            }
        }

        /// <summary>
        /// The waiting timer is removed before the event is raised. This frees the slot, so
        /// OnOfferBecameActive can create the expiration timer for the same offer.
        /// </summary>
        private void OnOfferWaitingCompleted(OfferModel offerModel)
        {
            OfferUserData offerUserData = offerModel.UserData as OfferUserData;
            RemoveOfferTimer(offerModel);
            if (OfferCanBeShown != null)
            {
                OfferCanBeShown(offerModel);
            }
        }

        /// <summary>
        /// A locked offer keeps its fired timer until UnlockOfferExpiration. If a display is open,
        /// its bought info is used, so a purchase made through the display can decide how the offer
        /// finishes.
        /// </summary>
        private void OnOfferExpired(OfferModel offerModel)
        {
            if (lockedOffers.Contains(offerModel))
            {
                return;
            }

            BoughtOfferInfo boughtInfo = null;
            if (offerDisplays.ContainsKey(offerModel))
            {
                IOfferDisplay display = offerDisplays[offerModel];
                boughtInfo = display.GetBoughtInfo();
            }

            if (boughtInfo == null)
            {
                boughtInfo = new BoughtOfferInfo(offerModel);
            }
            FinishOfferAndCreateNextTimers(boughtInfo);
        }

        /// <summary>
        /// Finishing can plan follow-up offers as soonToBeStarted. Each of them that has no timer
        /// yet gets one here.
        /// </summary>
        private void FinishOfferAndCreateNextTimers(BoughtOfferInfo boughtInfo)
        {
            FinishOffer(boughtInfo);
            List<OfferModel> planned = GetOffers(OfferUserData.OfferState.soonToBeStarted);
            for (int i = 0; i < planned.Count; i++)
            {
                if (timerByOffer.ContainsKey(planned[i]))
                {
                    continue;
                }

                CreateOfferTimer(planned[i]);
            }
        }

        /// <summary>
        /// Does nothing when the user-data manager is missing. The modifications are built before
        /// the timer is removed and applied before the event, so the times in the Finished event
        /// are read after the update.
        /// </summary>
        private void FinishOffer(BoughtOfferInfo boughtInfo)
        {
            var udManager = UDManager;
            if (udManager == null)
            {
                return;
            }

            OfferModel offerModel = boughtInfo.offerModel;
            List<UDModification> modifications = boughtInfo.WasBought ? CreateBoughtModifications(boughtInfo) : CreateExpiredModifications(boughtInfo);
            if (timerByOffer.ContainsKey(offerModel))
            {
                RemoveOfferTimer(offerModel);
            }

            udManager.applayUDModifications(modifications, true);

            var eventManager = EventManager;
            if (eventManager != null)
            {
                OfferUserData offerUserData = offerModel.UserData as OfferUserData;
                GameEventsArgs args = new GameEventsArgs();
                args.SetArg(OFFER_NAME_ARG, offerModel.Name);
                args.SetArg(OFFER_START_TIME_ARG, offerUserData.StartTime);
                args.SetArg(OFFER_EXPIRATION_TIME_ARG, offerUserData.ExpirationTime);
                args.SetArg(OFFER_FINISH_TIME_ARG, offerUserData.FinishedTime);
                eventManager.Notify(eventManager.RegisterGameEvent(OFFER_FINISHED_EVENT_NAME), args);
            }

            if (OfferFinished != null)
            {
                OfferFinished(boughtInfo.offerModel);
            }
        }

        /// <summary>
        /// Every link whose conditions pass plans its next offer, so one purchase can plan several.
        /// The time is counted from the latest purchase: bought at 5000 with delay 3600, the next
        /// offer becomes valid at 8600. A zero purchase time is only logged and is still used.
        /// </summary>
        private List<UDModification> CreateBoughtModifications(BoughtOfferInfo boughtInfo)
        {
            OfferModel offerModel = boughtInfo.offerModel;
            LinkConditionArgs args = LinkConditionArgs.CreateArgs(boughtInfo);
            List<UDModification> modifications = new List<UDModification>();
            int latestBoughtTimeStamp = boughtInfo.LatestBoughtTimeStamp;
            if (latestBoughtTimeStamp == 0)
            {
                DebugConsole.Log("latestBoughtTimeStamp == 0");
            }

            modifications.AddRange((offerModel.UserData as OfferUserData).CreateBoughtModifications(latestBoughtTimeStamp));
            for (int i = 0; i < offerModel.links.Length; i++)
            {
                if (offerModel.links[i].CheckConditions(args))
                {
                    OfferLinkModel linkModel = offerModel.links[i];
                    OfferModel next = linkModel.nextOfferModel;
                    // For this link name, the target is the most recently finished offer that
                    // links to this one, not the configured next offer.
                    if (linkModel.nextOfferName == "PREV_OFFER_OF_THIS")
                    {
                        next = GetLatestPrevOfferOf(offerModel);
                    }

                    if (next == null)
                    {
                        DebugConsole.Log("Failed to get next offer of offer " + offerModel.Name + " args " + args.ToString());
                        continue;
                    }
                    modifications.Add((next.UserData as OfferUserData).CreateOnBecameNextValidModification(latestBoughtTimeStamp + linkModel.delay));
                }
            }

            return modifications;
        }

        /// <summary>
        /// Follow-up times count from the expiration time, not from the time the expiry is handled.
        /// An offer that expired at 2000 with link delay 600 plans its next offer at 2600, even if
        /// this runs at 2500 after a lock or a late start.
        /// </summary>
        private List<UDModification> CreateExpiredModifications(BoughtOfferInfo boughtInfo)
        {
            OfferModel offerModel = boughtInfo.offerModel;
            OfferUserData udData = offerModel.UserData as OfferUserData;
            LinkConditionArgs args = LinkConditionArgs.CreateArgs(boughtInfo);
            List<UDModification> modifications = new List<UDModification>();
            int currentTimeStamp = CurrentTimeStamp;
            modifications.Add(udData.CreateExpiredModification());
            for (int i = 0; i < offerModel.links.Length; i++)
            {
                if (offerModel.links[i].CheckConditions(args))
                {
                    OfferLinkModel linkModel = offerModel.links[i];
                    OfferModel next = linkModel.nextOfferModel;
                    if (linkModel.nextOfferName == "PREV_OFFER_OF_THIS")
                    {
                        next = GetLatestPrevOfferOf(offerModel);
                    }

                    if (next == null)
                    {
                        DebugConsole.Log("Failed to get next offer of offer " + offerModel.Name + " args " + args.ToString());
                        continue;
                    }
                    modifications.Add((next.UserData as OfferUserData).CreateOnBecameNextValidModification(udData.ExpirationTime + linkModel.delay));
                }
            }

            return modifications;
        }

        /// <summary>
        /// Among inactive offers with a link to this offer, returns the one with the largest
        /// positive FinishedTime. It returns null if there is none.
        /// </summary>
        private OfferModel GetLatestPrevOfferOf(OfferModel offerModel)
        {
            int latestFinishTime = 0;
            OfferModel prev = null;
            List<OfferModel> inactiveOffers = GetOffers(OfferUserData.OfferState.inactive);
            for (int i = 0; i < inactiveOffers.Count; i++)
            {
                OfferModel potentialPrev = inactiveOffers[i];
                OfferUserData udData = potentialPrev.UserData as OfferUserData;
                for (int j = 0; j < potentialPrev.links.Length; j++)
                {
                    if (potentialPrev.links[j].nextOfferModel == offerModel && udData.FinishedTime > latestFinishTime)
                    {
                        prev = potentialPrev;
                        latestFinishTime = udData.FinishedTime;
                    }
                }
            }

            return prev;
        }

        /// <summary>
        /// Rebuilds everything under the controller lock. Displays close and controllers
        /// deinitialize before the timers are dropped. The offers are then checked and timed again
        /// from the synced data, and only after that are controllers initialized again, so they see
        /// the new state.
        /// </summary>
        private void OnServerSyncCompleted()
        {
            lock (offerControllers)
            {
                List<IOfferDisplay> activeDisplays = new List<IOfferDisplay>(offerDisplays.Values);
                for (int i = activeDisplays.Count - 1; i >= 0; i--)
                {
                    activeDisplays[i].CloseDisplay();
                }

                for (int i = offerControllers.Count - 1; i >= 0; i--)
                {
                    offerControllers[i].DeinitOfferController();
                }

                List<OfferModel> activeTimers = new List<OfferModel>(timerByOffer.Keys);
                for (int i = activeTimers.Count - 1; i >= 0; i--)
                {
                    RemoveOfferTimer(activeTimers[i]);
                }

                InitOffers();
                for (int i = offerControllers.Count - 1; i >= 0; i--)
                {
                    offerControllers[i].InitOfferController();
                }
            }
        }
    }
}
