using BillingModule.BiilingProviders;

namespace BillingModule.Purchase
{
    /// <summary>
    /// One purchase run; T is a result passed to both events along with the purchase itself.
    /// </summary>
    public interface IPurchase<T>
    {
        /// <summary>
        /// Called when  purchase seccuful.
        /// </summary>
        /// <param name="productsInformation">Information about product.</param>
        event System.Action<IPurchasableProduct, T, IPurchase<T>> PurchaseComplete;

        /// <summary>
        /// Called when  purchase failed.
        /// </summary>
        /// <param name="productsInformation">Information about product.</param>
        event System.Action<IPurchasableProduct, T, IPurchase<T>> PurchaseFailed;
        /// <summary>
        /// Starts the purchase; the result comes back through one of the events.
        /// </summary>
        void DoPurchase();
    }
}
