/*
 * Base billing provider that exposes the purchase lifecycle events and gives subclasses protected
 * On... methods to raise them. It optionally holds a verification provider: its approval routes to
 * OnPurchaseComplete and its failure to PurchaseFailed with reason VerificationFailed. The
 * defaults are that InitiatePurchase throws, a price lookup returns null, initialization reports
 * done and the UI is locked during a purchase. If nobody subscribes to PurchaseComplete, the
 * provider applies the purchased product's real-money modifications itself.
 */
using System;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace BillingModule.BiilingProviders
{
    public class BaseBillingProvider : IBillingProvider
    {
        protected PurchaseVerification.IBillingVerification _verificationProvider;
        protected bool _isVerificationEnabled;

        public BaseBillingProvider()
        {
        }

        public Price.IProductPrice ProductPrice
        {
            get;
            set;
        }

        protected PurchaseVerification.IBillingVerification VerificationProvider
        {
            get { return _verificationProvider; }
            set
            {
                // Assigning null clears the verifier and turns verification off.
                if (value == null)
                {
                    _verificationProvider = null;
                    IsVerificationEnabled = false;
                    return;
                }

                IsVerificationEnabled = true;
                _verificationProvider = value;
                // Approval from the verifier is handled exactly like a completed purchase.
                _verificationProvider.VerificationApproved += OnPurchaseComplete;
                _verificationProvider.VerificationFailed += OnVerificationFailed;
                // The base handlers for service availability throw NotImplementedException, so a
                // subclass that enables verification must override both.
                _verificationProvider.ServiceAvailable += OnVerificationServiceAvailable;
                _verificationProvider.ServiceUnavailable += OnVerificationServiceUnavailable;
            }
        }

        public bool IsVerificationEnabled
        {
            get { return _isVerificationEnabled; }
            set { _isVerificationEnabled = value; }
        }

        public event Action<IPurchasableProduct, Type> PurchaseCancelled;
        public event Action<IPurchasableProduct> PurchaseApproved;
        public event Action<IPurchasableProduct, Type> PurchaseComplete;
        public event Action<IPurchasableProduct, BillingFailReasons, Type> PurchaseFailed;
        public event Action<IPurchasableProduct> PurchaseRefunded;
        public event Action<bool> TransactionsRestored;
        public event Action<IPurchasableProduct, Price.IProductPrice, Type> ProductInformationReady;

        protected virtual void OnProductInformationReady(IPurchasableProduct product, Price.IProductPrice price, Type type)
        {
            ProductInformationReady?.Invoke(product, price, type);
        }

        protected virtual void OnVerificationServiceAvailable()
        {
            throw new NotImplementedException("OnVerificationServiceAvailable error");
        }

        protected virtual void OnVerificationServiceUnavailable()
        {
            throw new NotImplementedException("OnVerificationServiceUnavailable error");
        }

        protected virtual void OnPurchaseComplete(IPurchasableProduct product, Type productType)
        {
            // A PurchaseComplete subscriber takes over applying the purchase; the code below runs
            // only when there is none.
            if (PurchaseComplete != null)
                PurchaseComplete.Invoke(product, productType);
            else
            {
                // The product is looked up by ProductName in the model manager; if no ProductModel
                // has that name nothing is applied, otherwise its ApplicableModifications are
                // applied with the first flag set to true.
                var ge = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
                var modelManager = ge.getModelManager();
                var pm = modelManager.getModelByName(typeof(ProductModel), product.ProductName) as ProductModel;

                if (pm == null) return;

                //Applay real money modifications
                ge.getUserDataManager().applayUDModifications(pm.ApplicableModifications, true, false, false);
            }
        }

        protected virtual void OnPurchaseCancelled(IPurchasableProduct product, Type productType)
        {
            if (PurchaseCancelled != null)
                PurchaseCancelled.Invoke(product, productType);
        }

        protected virtual void OnPurchaseApproved(IPurchasableProduct product)
        {
            if (PurchaseApproved != null)
                PurchaseApproved.Invoke(product);
        }

        /// <summary>
        /// This handler is private and always reports VerificationFailed, unlike OnPurchaseFailed,
        /// which takes a reason and defaults to Unknown.
        /// </summary>
        private void OnVerificationFailed(IPurchasableProduct product, Type type)
        {
            if (PurchaseFailed != null)
                PurchaseFailed.Invoke(product, BillingFailReasons.VerificationFailed, type);
        }

        protected virtual void OnPurchaseFailed(IPurchasableProduct product, Type type, BillingFailReasons reason = BillingFailReasons.Unknown)
        {
            if (PurchaseFailed != null)
                PurchaseFailed.Invoke(product, reason, type);
        }

        protected virtual void OnPurchaseRefunded(IPurchasableProduct product)
        {
            if (PurchaseRefunded != null)
                PurchaseRefunded.Invoke(product);
        }

        protected virtual void OnTransactionsRestored(bool restore)
        {
            if (TransactionsRestored != null)
                TransactionsRestored.Invoke(restore);
        }

        public virtual void InitiatePurchase(IPurchasableProduct purchasaData)
        {
            // Each concrete provider must override this; the base has no way to buy anything.
            throw new NotImplementedException("initiate Purchase error");
        }

        public virtual void RestoreTransactions()
        {
        }

        public virtual void Initialize()
        {
        }

        public virtual void EnableVerification(PurchaseVerification.IBillingVerification verificationProvider)
        {
            // A null argument is ignored, so verification can be turned off only through
            // DisableVerification.
            if (verificationProvider == null) return;

            IsVerificationEnabled = true;
            VerificationProvider = verificationProvider;
        }

        public virtual void DisableVerification()
        {
            VerificationProvider = null;
        }

        /// <summary>
        /// The base knows no prices; subclasses return a price for the type tag they use.
        /// </summary>
        public virtual Price.IProductPrice GetProductPrice(IPurchasableProduct product)
        {
            return null;
        }

        public virtual bool IsLockUIDuringPurchase()
        {
            return true;
        }

        /// <summary>
        /// Returning false leaves applying real-money modifications to the client, as done in
        /// OnPurchaseComplete.
        /// </summary>
        public virtual bool IsRealPriceModificationsAppliedOnServer()
        {
            return false;
        }

        public virtual bool IsInitialized
        {
            get { return true; }
        }

        public virtual string InitializationResult
        {
            get { return string.Empty; }
        }
    }
}
