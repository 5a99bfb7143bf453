/*
 * Abstract purchase flow for one product. TryPurchseProduct always emits a tryPurchase event. If
 * IsPurchaseAvailable allows it, it clears isAborted, marks the purchase as running, optionally
 * locks the GUI, notifies "purchasingRequest", raises PurchasingBegan and the begin callbacks, and
 * calls the subclass PurchaseProduct. The subclass ends the attempt with OnPurchaseComplete,
 * OnPurchaseCancelled or OnPurchaseFailed. Each of these releases the lock and clears isPurchasing
 * first, then notifies the event manager, raises the C# event and invokes the inspector callbacks,
 * in that order. A completed purchase blocks later attempts unless availableMultiplePurchase is
 * set. Product-model updates are ignored while a purchase runs.
 */
using System.Collections.Generic;
using BillingModule.Price;
using UnityUtils.GameEventModule;
using BillingModule;
using UnityEngine;
using Assets.Modules.utils.singletone;
using Assets.scripts.JewelBay.Helpers;
using PopupManager = Assets.Modules.PopupManager;

namespace BillingModule
{
    public abstract class ProductController : BaseProductController
    {
        [SerializeField, Header("Purchasing")]
        protected bool availableMultiplePurchase;

        /// <summary>
        /// isPurchasing spans OnPurchasingBegan to UnlockPurchase. isPurchasingCompleted is set on
        /// success and never cleared here. isAborted is set by AbortPurchase and cleared at the
        /// next attempt.
        /// </summary>
        protected bool isPurchasing;
        protected bool isPurchasingCompleted;
        protected bool isAborted;

        #region BaseProductController

        public override event System.Action<BaseProductController> PurchasingBegan;
        public override event System.Action<BaseProductController> PurchasingCompleted;
        public override event System.Action<BaseProductController> PurchasingFailed;
        public override event System.Action<BaseProductController> PurchasingCanceled;

        public override bool IsPurchasing
        {
            get { return isPurchasing; }
        }

        public override bool IsPurchasingCompleted
        {
            get { return isPurchasingCompleted; }
        }

        /// <summary>
        /// The callback lists are assigned by reference, so both controllers then share the same
        /// List instances.
        /// </summary>
        public override void InitInspector(BaseProductController srcProductController)
        {
            base.InitInspector(srcProductController);
            ProductController controller = srcProductController as ProductController;
            if(controller != null)
            {
                availableMultiplePurchase = controller.availableMultiplePurchase;
                OnPurchaseCompleteActions = controller.OnPurchaseCompleteActions;
                OnPurchaseBeginActions = controller.OnPurchaseBeginActions;
                OnPurchaseFailedActions= controller.OnPurchaseFailedActions;
                OnPurchaseCanceledActions = controller.OnPurchaseCanceledActions;
            }
        }

        #endregion

        protected abstract void PurchaseProduct();

        public override bool IsPurchaseAvailable()
        {
            // For example, after one success with availableMultiplePurchase false, this returns
            // false for good. A null Product or a running purchase also returns false.
            return !isPurchasing && (availableMultiplePurchase || !isPurchasingCompleted) && Product != null;
        }

        public override void TryPurchseProduct()
        {
            // Sent before the availability check, so rejected attempts are reported too.
            SendTryPurchaseProductEvent();

            if(!IsPurchaseAvailable())
            {
                return;
            }
            // Reset here so an abort of an earlier attempt doesn't suppress this attempt's cancel
            // or fail outcome.
            isAborted = false;
            OnPurchasingBegan();
            PurchaseProduct();
        }

        /// <summary>
        /// Acts only while a purchase runs, and only once per attempt. It reports a failure at
        /// once, and isAborted makes later billing cancel or fail reports skip their outcome.
        /// </summary>
        public override void AbortPurchase()
        {
            if(!isPurchasing)
            {
                return;
            }
            if(isAborted)
            {
                return;
            }
            isAborted = true;
            OnPurchaseFailed();
        }

        [SerializeField, Header("Callbacks")]
        protected List<EventDelegate>  OnPurchaseBeginActions = new List<EventDelegate>();
        [SerializeField]
        protected List<EventDelegate> OnPurchaseCompleteActions = new List<EventDelegate>();
        [SerializeField]
        protected List<EventDelegate> OnPurchaseFailedActions = new List<EventDelegate>();
        [SerializeField]
        protected List<EventDelegate> OnPurchaseCanceledActions = new List<EventDelegate>();

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
            // If the object is destroyed mid-purchase, the GUI lock is released. The singleton is
            // checked because it may already be gone during teardown.
            if(isPurchasing && Singleton<PopupManager.PopupManager>.Instance != null)
            {
                Singleton<PopupManager.PopupManager>.Instance.UnlockGui(false);
            }
        }

        /// <summary>
        /// Keeps the product fixed while a purchase runs, so completion applies the modifications
        /// of the product actually being bought.
        /// </summary>
        protected override void UpdateProduct(ProductModel newProduct)
        {
            if(!isPurchasing)
            {
                base.UpdateProduct(newProduct);
            }
        }

        protected virtual void OnPurchasingBegan()
        {
            isPurchasing = true;
            if (LockUIDuringPurchase)
            {
                // Paired with UnlockGui in UnlockPurchase under the same LockUIDuringPurchase
                // condition.
                Singleton<PopupManager.PopupManager>.Instance.LockGui(false);
            }
            eventManager.Notify("ProductController.purchasingRequest", GetPurchasingRequestEventArgs());
            if (PurchasingBegan != null)
            {
                PurchasingBegan(this);
            }
            ActionInvoker.InvokeCallbacks(OnPurchaseBeginActions);
        }

        protected void OnPurchaseComplete()
        {
            // When modifications are applied server side, an empty list is passed instead of the
            // product's ApplicableModifications.
            if (this.ModificationsAppliedOnServerSide)
                geManager.getUserDataManager().applayUDModifications(new List<UDModification>(), true);
            else
                geManager.getUserDataManager().applayUDModifications(this.Product.ApplicableModifications, true);

            // The unlock and the completed flag come before every notification, so handlers see
            // IsPurchasing false and IsPurchasingCompleted true.
            UnlockPurchase();
            isPurchasingCompleted = true;
            
            eventManager.Notify("ProductController.successPurchasing", GetSuccessPurchasingEventArgs());

            if (PurchasingCompleted != null)
            {
                PurchasingCompleted(this);
            }
            ActionInvoker.InvokeCallbacks(OnPurchaseCompleteActions);
        }

        protected virtual void OnPurchaseCancelled()
        {
            UnlockPurchase();
            eventManager.Notify("ProductController.canceledPurchasing", GetCanceledPurchasingEventArgs());

            if (PurchasingCanceled != null)
            {
                PurchasingCanceled(this);
            }
            ActionInvoker.InvokeCallbacks(OnPurchaseCanceledActions);
        }

        protected virtual void OnPurchaseFailed()
        {
            UnlockPurchase();
            eventManager.Notify("ProductController.failurePurchasing", GetFailurePurchasingEventArgs());

            if (PurchasingFailed != null)
            {
                PurchasingFailed(this);
            }
            ActionInvoker.InvokeCallbacks(OnPurchaseFailedActions);
        }

        /// <summary>
        /// Each Get*EventArgs hook builds fresh args filled by StoreEventArgs. Overrides can add
        /// keys after calling base.
        /// </summary>
        protected virtual GameEventsArgs GetTryPurchaseEventArgs()
        {
            GameEventsArgs args = new GameEventsArgs();
            StoreEventArgs(args);
            return args;
        }

        protected virtual GameEventsArgs GetPurchasingRequestEventArgs()
        {
            GameEventsArgs args = new GameEventsArgs();
            StoreEventArgs(args);
            return args;
        }

        /// <summary>
        /// Requires a non-null Product and an existing PopupManager singleton, since both are read
        /// without checks.
        /// </summary>
        public override void StoreEventArgs(GameEventsArgs eventArgs)
        {
            eventArgs.SetArg("productName", Product.Name);
            eventArgs.SetArg("popupOpenID", Singleton<PopupManager.PopupManager>.Instance.ActivePopupOpenTime);
        }

        protected virtual GameEventsArgs GetSuccessPurchasingEventArgs()
        {
            GameEventsArgs args = new GameEventsArgs();
            StoreEventArgs(args);
            return args;
        }

        protected virtual GameEventsArgs GetCanceledPurchasingEventArgs()
        {
            GameEventsArgs args = new GameEventsArgs();
            StoreEventArgs(args);
            return args;
        }

        protected virtual GameEventsArgs GetFailurePurchasingEventArgs()
        {
            GameEventsArgs args = new GameEventsArgs();
            StoreEventArgs(args);
            return args;
        }

        private void UnlockPurchase()
        {
            if (LockUIDuringPurchase)
            {
                Singleton<PopupManager.PopupManager>.Instance.UnlockGui(false);
            }
            isPurchasing = false;
        }

        protected void SendTryPurchaseProductEvent()
        {
            eventManager.Notify("ProductController.tryPurchase", GetTryPurchaseEventArgs());
        }
    }
}
