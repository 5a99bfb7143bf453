using BillingModule.Price;

namespace BillingModule.PurchaseVerification
{
    /// <summary>
    /// Data sent for purchase verification.
    /// </summary>
    public interface IPurchaseData
    {
        /// <summary>
        /// localized body price of the item
        /// </summary>
        IProductPrice Price { get; set; }

        /// <summary>
        /// signature of the purchase
        /// </summary>
        string Signature { get; set; }

        /// <summary>
        /// generated purchase data
        /// </summary>
        string InAppPurchaseData { get; set; }

        /// <summary>
        /// identifier of the device
        /// </summary>
        string DeviceId { get; set; }

        /// <summary>
        /// purchased item
        /// </summary>
        IPurchasableProduct PurchasedProduct { get; set; }
    }
}
