/*
 * Base for a clickable offer button. Setup stores the model, fetches its timer from the
 * OfferManager provider component and shows the localized name. Update then redraws the countdown
 * every frame. A click sends an Offer.ButtonClicked game event and then raises OfferButtonClicked.
 * Subclasses supply the label drawing.
 */
using System;
using UnityEngine;
using UnityUtils.GameEventModule;

namespace Sales
{
    public abstract class OfferButton : MonoBehaviour
    {
        public OfferModel offerModel;

        private OfferTimer timer;

        protected GameEventManager EventManager
        {
            get
            {
                // When this lookup yields no GameEventManager the property is null; the click then
                // skips the game event but still raises OfferButtonClicked.
                return Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager;
            }
        }

        public event Action<object> OfferButtonClicked;

        public void Setup(OfferModel offerModel)
        {
            this.offerModel = offerModel;

            OfferManager offerManager = Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(OfferManager)) as OfferManager;
            timer = offerManager.GetOfferTimer(offerModel);

            if (timer == null)
            {
                // A missing timer is only logged, and Update then leaves the timer label
                // untouched.
                DebugConsole.Log("Failed to get timer for " + offerModel.Name, LogType.Error);
            }

            SetOfferNameLabelText(offerModel.LocalizedName);
        }

        public void OnOfferButtonClicked()
        {
            GameEventManager eventManager = EventManager;

            if (eventManager != null)
            {
                OfferUserData userData = offerModel.UserData as OfferUserData;
                // The event carries the offer name, the button's GameObject name, and the start
                // and expiration times stored in the offer's user data.
                GameEventsArgs args = new GameEventsArgs(null);

                args.SetArg("offerName", offerModel.Name);
                args.SetArg("buttonName", gameObject.name);
                args.SetArg("startTime", userData.StartTime);
                args.SetArg("expirationTime", userData.ExpirationTime);

                eventManager.Notify(eventManager.RegisterGameEvent("Offer.ButtonClicked"), args, false);
            }

            if (OfferButtonClicked != null)
            {
                OfferButtonClicked(this);
            }
        }

        protected abstract void SetTimerLabelText(string timerText);

        protected abstract void SetOfferNameLabelText(string offerNameText);

        private void Update()
        {
            if (timer != null)
            {
                SetTimerLabelText(timer.GetDefaultFormattedString());
            }
        }
    }
}
