using System;
using BillingModule.Price;
using UnityEngine.Purchasing;

namespace BillingModule
{
    /// <summary>
    /// Entry point to billing: starts the store, routes purchases, and sends results to observers
    /// grouped by price type.
    /// </summary>
    public interface IBillingManager
    {
        /// <summary>
        ///     Occures when init sucssesful.
        /// </summary>
        event Action InitSuccessful;

        /// <summary>
        ///     Occures when init failed.
        /// </summary>
        event Action InitFailed;

        /// <summary>
        ///     Start initializations of billing module.
        /// </summary>
        /// <param name="billingModulePlatforms">Platform wich billing module will work with.</param>
        void Init(BillingModulePlatforms billingModulePlatforms);

        /// <summary>
        ///     Add listeners from observer which implement IBillingObserver
        /// </summary>
        /// <param name="observer">Observer</param>
        /// <param name="priceType">Wcich price type will return</param>
        void SubscribePurchasingEvents(IBillingObserver observer, Type priceType);

        /// <summary>
        ///     Remove listeners from observer which implement IBillingObserver
        /// </summary>
        /// <param name="observer">Observer</param>
        /// <param name="priceType">Wcich price type will return</param>
        void UnsubscribePurchasingEvents(IBillingObserver observer, Type priceType);

        /// <summary>
        /// Stop all request getting info.
        /// </summary>
        void UnsubscribeFromProductInfoEvent(IBillingObserver observer, Type priceType);

        /// <summary>
        ///     Starting purhasing product
        /// </summary>
        /// <param name="product">Information about product.</param>
        /// <param name="billingObsrver">Observer for product.</param>
        void PurchseItem(Type productType, IPurchasableProduct product, IBillingObserver billingObsrver);

        /// <summary>
        ///     Update and fill information about product.
        /// </summary>
        /// <param name="product">Information about product.</param>
        /// <param name="billingObsrver">Observer for product.</param>
        void UpdateProductDetails(Type type, IPurchasableProduct product, IBillingObserver billingObsrver);

        /// <summary>
        /// Registers a billing provider for the given price type.
        /// </summary>
        void RegisterBillingProvider(Type priceType, BiilingProviders.IBillingProvider billingProvider);

        /// <summary>
        /// Queries <see cref=" IProductPrice"/> object for a given product.
        /// </summary>
        /// <param name="product">The <see cref="IPurchasableProduct"/> to query</param>
        IProductPrice GetProductPrice(IPurchasableProduct product);

        /// <summary>
        /// Indicates whether the purchase UI should be locked during a purchase.
        /// </summary>
        bool IsLockUIDuringPurchase();

        /// <summary>
        /// Indicates whether the real price is already modified by the store
        /// </summary>
        bool IsRealPriceModificationsAppliedOnServer();
    }
}
