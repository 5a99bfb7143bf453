using BillingModule.Price;
using UnityEngine.Purchasing;

namespace BillingModule
{
    /// <summary>
    /// A product as seen by the store; ProductName must match the store identifier.
    /// </summary>
    public interface IPurchasableProduct
    {
        /// <summary>
        /// Represents  product identifier in Market
        /// </summary>
        string ProductName { get; set; }

        /// <summary>
        ///  Title of item.
        /// </summary>
        string title { get; set; }

        /// <summary>
        ///  Description of item.
        /// </summary>
        string description { get; set; }

        /// <summary>
        ///  Price of product in local currency.
        /// </summary>
        decimal PriceInLocalCurrency { get; set; }

        /// <summary>
        /// Type of Product.
        /// </summary>
        ProductType PurchaseType { get; set; }

        /// <summary>
        /// Data about product.
        /// </summary>
        string PurchaseResponseData { get; set; }

        /// <summary>
        /// Returns <see cref="BillingModule.Price.IProductPrice"/> object for a given product.
        /// </summary>
        IProductPrice GetProductPrice(System.Type productType);
    }
}
