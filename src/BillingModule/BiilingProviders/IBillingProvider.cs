using System;
using BillingModule.Price;
using BillingModule.PurchaseVerification;

namespace BillingModule.BiilingProviders
{
    /// <summary>
    /// Adapter over one store; raises purchase and restore events that the billing manager passes
    /// on.
    /// </summary>
    public interface IBillingProvider
    {
        /// <summary>
        /// Called when  TransactionHasFailedEvent occures.
        /// </summary>
        /// <param name="productsInformation">Information about purchased item.</param>
        /// <param name="reason">The reason of purchase filing.</param>
        /// <param name="productType">Type of Product.</param>
        event Action<IPurchasableProduct, BillingFailReasons, Type> PurchaseFailed;

        /// <summary>
        /// Called when PurchaseFailedEvent occures.
        /// </summary>
        /// <param name="productsInformation">Information about purchased item.</param>
        /// <param name="productType">Type of Product.</param> 
        event Action<IPurchasableProduct, Type> PurchaseCancelled;

        /// <summary>
        ///  Called when TransactionCompleteEvent occures.
        /// </summary>
        /// <param name="productsInformation">Information about purchased item.</param>
        /// <param name="productType">Type of Product.</param>
        event Action<IPurchasableProduct, Type> PurchaseComplete;

        /// <summary>
        /// Called when AfterUpdateInfoEvent occures.
        /// </summary>
        /// <param name="productsInformation">Information about purchased item.</param>
        /// <param name="productType">Type of Product.</param>
        event Action<IPurchasableProduct, IProductPrice, Type> ProductInformationReady;

        /// <summary>
        /// When the item renfunded to users.
        /// </summary>
        event Action<IPurchasableProduct> PurchaseRefunded;

        /// <summary>
        /// When the item In <see cref="IPurchasableProduct"/> wich renfunded to users.
        /// </summary>
        event Action<bool> TransactionsRestored;


        /// <summary>
        /// Starting purchase Product.
        /// </summary>
        /// /// <param name="product">Information about purchesed product.</param>
        void InitiatePurchase(IPurchasableProduct purchasableProduct);

        /// <summary>
        /// Restore previously purchased transactions.
        /// </summary>
        void RestoreTransactions();

        /// <summary>
        /// Starting intialize Module.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Starting verification of transaction.
        /// </summary>
        /// <param name="verificationProvider">Verification provider.</param>
        void EnableVerification(IBillingVerification verificationProvider);

        /// <summary>
        ///  Disable verification of transaction.
        /// </summary>
        void DisableVerification();

        /// <summary>
        /// Indicator - is intialization of Module finished.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Result of intialization.
        /// </summary>
        string InitializationResult { get; }

        /// <summary>
        /// Gets a <see cref=" IProductPrice"/> object for a given product.
        /// </summary>
        IProductPrice GetProductPrice(IPurchasableProduct product);
        /// <summary>
        /// When true the shop UI stays locked until the purchase result.
        /// </summary>
        bool IsLockUIDuringPurchase();
        /// <summary>
        /// When true the store price already includes discounts.
        /// </summary>
        bool IsRealPriceModificationsAppliedOnServer();
    }
}
