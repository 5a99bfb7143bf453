using System;
using BillingModule.Price;

namespace BillingModule
{
    /// <summary>
    /// Receives purchase results; each call carries the product type so one observer can serve
    /// several price types.
    /// </summary>
    public interface IBillingObserver
    {
        /// <summary>
        /// Called when  TransactionHasFailedEvent occures.
        /// </summary>
        /// <param name="productsInformation">Information about purchased item.</param>
        /// <param name="reason">The reason of purchase filing.</param>
        /// <param name="productType">Type of Product.</param>
        void PurchaseFailed(IPurchasableProduct productsInformation, BillingFailReasons reason, Type productType);

        /// <summary>
        /// Called when PurchaseFailedEvent occures.
        /// </summary>
        /// <param name="productsInformation">Information about purchased item.</param>
        /// <param name="productType">Type of Product.</param> 
        void PurchaseCancelled(IPurchasableProduct productsInformation, Type productType);

        /// <summary>
        /// Called when AfterUpdateInfoEvent occures.
        /// </summary>
        /// <param name="productsInformation">Information about purchased item.</param>
        /// <param name="productType">Type of Product.</param>
        void PurchasableItemInformationObtained(IPurchasableProduct productsInformation, IProductPrice productType, Type type);

        /// <summary>
        ///  Called when TransactionCompleteEvent occures.
        /// </summary>
        /// <param name="productsInformation">Information about purchased item.</param>
        /// <param name="productType">Type of Product.</param>
        void PurchaseComplete(IPurchasableProduct productsInformation, Type productType);
    }
}
