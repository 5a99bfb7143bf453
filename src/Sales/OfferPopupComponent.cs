/*
 * A base MonoBehaviour that drives an offer popup. It checks the offer's state, clones one product
 * view per offer product, reports the offer's activation to OfferManager and registers itself as
 * the offer's display. Each view's purchase events lock offer expiration while a purchase runs and
 * unlock it on cancel, failure or completion. Completed purchases are recorded, and once every
 * view's controller reports completion, the bought info goes to OfferManager and the popup closes.
 * Deinit undoes the subscriptions and the registration. Subclasses decide how name and timer text
 * are shown, and Update refreshes the timer text each frame.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.modules.utils;
using BillingModule;
using UnityEngine;

namespace Sales
{
    public abstract class OfferPopupComponent : MonoBehaviour, IOfferDisplay
    {
        public OfferProductView viewTemplate;
        public Transform viewsParent;

		protected OfferModel offerModel;
		protected OfferTimer offerTimer;
		protected OfferProductView[] productViews;
		protected Popup popup;
        /// <summary>
        /// Holds BoughtOfferProductInfo entries, appended as purchases complete; GetBoughtInfo
        /// copies them in that order.
        /// </summary>
        protected List<object> boughtProducts = new List<object>();

        public OfferModel Offer { get { return offerModel; } }
        public string DisplayName { get { return this.gameObject.name; } }
        
		/// <summary>
		/// Looked up through ComponentProvider on every access rather than cached.
		/// </summary>
		protected OfferManager OfferManager { get { return ComponentProvider.GetProviderComponent(typeof(OfferManager)) as OfferManager; } }

        public void Setup(OfferModel offerModel, Popup popup)
		{
			this.offerModel = offerModel;
			this.popup = popup;

			// proper offer state can be 'shouldBeStarted' or 'active'
			var offerState = OfferManager.GetOfferState(offerModel);
			switch (offerState)
			{
				case OfferUserData.OfferState.shouldBeStarted:
				case OfferUserData.OfferState.active:
					break;
				// Any other state logs and returns before anything is subscribed or created, so a
				// later Deinit finds productViews null and skips the view loop.
				default:
					DebugConsole.Log("Bad offerState for offerPopup, offer: " + offerModel.Name + " offerState: " + offerState, LogType.Error, false);
					return;
			}

            SetOfferNameLabelsText(offerModel.LocalizedName);

			OfferManager.OfferFinished += OnOfferFinished;

            CreateProductViews();
            
			// Only an offer that has not started yet is reported as active, stamped with the
			// current Unix time; an offer that is already active is left as it is.
			switch (offerState)
			{
				case OfferUserData.OfferState.shouldBeStarted:
					OfferManager.OnOfferBecameActive(offerModel, TimeUtils.GetUnixTimeStamp());
					break;
				case OfferUserData.OfferState.active:
					break;
			}

			offerTimer = OfferManager.GetOfferTimer(offerModel);
            RegisterDisplay();
        }

		/// <summary>
		/// Undoes the subscriptions made in Setup and CreateProductViews. Removing a handler that
		/// was never added has no effect.
		/// </summary>
		public void Deinit()
        {
            UnregisterDisplay();
			
            if (productViews != null)
            {
                for (int i = 0; i < productViews.Length; i++)
                {
                    OfferProductView view = productViews[i];
                    ((ProductController)view.productController).PurchasingBegan -= OnPurchasingBegan;
                    ((ProductController)view.productController).PurchasingCanceled -= OnPurchasingCanceled;
                    ((ProductController)view.productController).PurchasingCompleted -= OnPurchasingCompleted;
                    ((ProductController)view.productController).PurchasingFailed -= OnPurchasingFailed;
                }
            }

			if (OfferManager != null)
			{
				OfferManager.OfferFinished -= OnOfferFinished;
			}
        }

		public void RegisterDisplay()
		{
			var om = OfferManager;
			if (om == null)
			{
                return;
			}

            om.RegisterDisplay(this);
		}

		public void UnregisterDisplay()
		{
			var om = OfferManager;
			if (om == null)
			{
                return;
			}

			om.UnregisterDisplay(this);
		}

        public BoughtOfferInfo GetBoughtInfo()
        {
            // Entries are added in this class only as BoughtOfferProductInfo, so the as cast
            // yields no nulls for them. With no purchases the array is empty.
            BoughtOfferProductInfo[] boughtProductInfoArr = new BoughtOfferProductInfo[boughtProducts.Count];
            for (int i = 0; i < boughtProducts.Count; i++)
            {
                boughtProductInfoArr[i] = boughtProducts[i] as BoughtOfferProductInfo;
            }

            var boughtInfo = new BoughtOfferInfo(offerModel, boughtProductInfoArr);
            return boughtInfo;
        }

        public void CloseDisplay()
        {
            popup.ClosePopup(false);
        }

        protected abstract void SetOfferNameLabelsText(string offerName);

        protected virtual void CreateProductViews()
        {
			// The template is hidden so only its clones show. Each clone is then activated,
			// because Instantiate copies the template's inactive state.
			viewTemplate.gameObject.SetActive(false);
            var offers = offerModel.CurrentOfferProducts.products;
            // Builds one view per product, in the order of CurrentOfferProducts.products; with no
            // products, productViews is an empty array.
            productViews = new OfferProductView[offers.Length];
            for (var i = 0; i < offers.Length; i++)
            {
                var newView = Instantiate(viewTemplate, viewsParent);
                newView.gameObject.SetActive(true);
                newView.Setup(offers[i]);
                ((ProductController)newView.productController).PurchasingBegan += OnPurchasingBegan;
                ((ProductController)newView.productController).PurchasingCanceled += OnPurchasingCanceled;
                ((ProductController)newView.productController).PurchasingCompleted += OnPurchasingCompleted;
                ((ProductController)newView.productController).PurchasingFailed += OnPurchasingFailed;
                productViews[i] = newView;
            }
        }

        private void OnOfferFinished(object obj)
        {
            // Finish events for other offers are ignored, using a reference comparison with this
            // popup's model.
            if (obj != offerModel)
                return;
            
            CloseDisplay();
        }

		private void OnPurchasingBegan(BaseProductController obj)
		{
			// Expiration stays locked from the start of a purchase until that purchase is
			// canceled, fails or completes, and each of those outcomes unlocks it.
			OfferManager.LockOfferExpiration(offerModel);
		}

		private void OnPurchasingCanceled(BaseProductController obj)
		{
			OfferManager.UnlockOfferExpiration(offerModel);
		}

        private void OnPurchasingCompleted(BaseProductController obj)
        {
			OfferManager.UnlockOfferExpiration(offerModel);
            OfferProduct offerProduct = null;
            for (int i = 0; i < productViews.Length; i++)
            {
                // The finishing controller is matched by reference to find which view and which
                // OfferProduct were bought.
                if (productViews[i].productController == obj)
                {
                    productViews[i].OnOfferBought();
                    offerProduct = productViews[i].offerProduct;
                    break;
                }
            }

            if (offerProduct == null)
            {
                DebugConsole.Log("Failed to find bought product", LogType.Error, false);
                return;
            }

            var boughtInfo = new BoughtOfferProductInfo(offerProduct, Assets.modules.utils.TimeUtils.GetUnixTimeStamp());
            boughtProducts.Add(boughtInfo);

            // all products were bought
            for (int i = 0; i < productViews.Length; i++)
            {
                // With three products, completing the first or second purchase returns here,
                // because another controller is still incomplete. Completing the third passes the
                // loop and reports the whole offer as bought.
                if (!productViews[i].productController.IsPurchasingCompleted)
                    return;
            }

            OfferManager.OnOfferBought(GetBoughtInfo());
            
            CloseDisplay();
        }

		private void OnPurchasingFailed(BaseProductController obj)
		{
			OfferManager.UnlockOfferExpiration(offerModel);
		}

		protected abstract void SetTimerLabelsText(string timerText);

        /// <summary>
        /// Unity calls this every frame. The timer labels are left untouched until Setup has set
        /// offerTimer.
        /// </summary>
        private void Update()
        {
			if (offerTimer != null)
				SetTimerLabelsText(offerTimer.GetDefaultFormattedString());
        }
    }
}
