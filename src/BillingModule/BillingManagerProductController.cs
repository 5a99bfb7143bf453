/*
 * Product controller that receives BillingManager purchase callbacks as an IBillingObserver and
 * turns them into the base controller's outcomes. Each callback ignores reports whose ProductName
 * differs from this controller's product. Otherwise it unsubscribes from the manager for that
 * product type and runs OnPurchaseComplete, OnPurchaseCancelled or OnPurchaseFailed. Cancel and
 * fail reports are suppressed when AbortPurchase has already reported a failure. PurchaseProduct
 * does nothing in this class.
 */
using BillingModule.Price;
using UnityEngine;
using Assets.Modules.utils.singletone;

namespace BillingModule
{
    public class BillingManagerProductController : ProductController, IBillingObserver
    {
        protected BillingManager _billingManager;

        /// <summary>
        /// The manager is looked up through ComponentProvider on first access and cached in
        /// _billingManager.
        /// </summary>
        protected BillingManager billingManager
        {
            get
            {
                if(_billingManager == null)
                {
                    _billingManager = (BillingManager)ComponentProvider.GetProviderComponent(typeof(BillingManager));
                }
                return _billingManager;
            }
        }

        protected virtual bool IsRealPrice { get { return false; } }

        public IPurchasableProduct lastBoughtProduct { get; protected set; }

        public virtual void PurchasableItemInformationObtained(IPurchasableProduct productsInformation, IProductPrice price, System.Type type)
        {
        }

        public virtual void PurchaseComplete(IPurchasableProduct productsInformation, System.Type productType)
        {
            // This is recorded before the name check, so it holds the last completion reported for
            // any product.
            lastBoughtProduct = productsInformation;
            if (!string.Equals(Product.ProductName, productsInformation.ProductName))
            {
                return;
            }
            // Unsubscribes before running the outcome, so this controller receives no further
            // reports for productType.
            billingManager.UnsubscribePurchasingEvents(this, productType);
            OnPurchaseComplete();
        }

        public virtual void PurchaseCancelled(IPurchasableProduct productsInformation, System.Type productType)
        {
            if (!string.Equals(Product.ProductName, productsInformation.ProductName))
            {
                return;
            }
            billingManager.UnsubscribePurchasingEvents(this, productType);
            // An abort already fired the failure outcome and cleared isPurchasing, so a second
            // outcome is skipped. Completion has no such check.
            if(!isAborted)
            {
                OnPurchaseCancelled();
            }
        }

        public virtual void PurchaseFailed(IPurchasableProduct productsInformation, BillingFailReasons reason, System.Type productType)
        {
            if (!string.Equals(Product.ProductName, productsInformation.ProductName))
            {
                return;
            }
            billingManager.UnsubscribePurchasingEvents(this, productType);
            if(!isAborted)
            {
                OnPurchaseFailed();
            }
        }

        protected override void PurchaseProduct()
        {
        }
    }
}
