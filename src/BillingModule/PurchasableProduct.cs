/*
 * Plain data object for a product: name, texts, local price, store product type and response data.
 */
using System;
using BillingModule.Price;
using UnityEngine.Purchasing;

namespace BillingModule
{
  public class PurchasableProduct : IPurchasableProduct
  {
    /// <summary>
    /// Copies only the name, description and title; price, type and the other fields keep their
    /// defaults.
    /// </summary>
    public PurchasableProduct(IPurchasableProduct product) : this(product.ProductName, product.description, product.title, string.Empty)
    {
    }

    public PurchasableProduct(string name, string description = "", string title = "", string localizedPrice = "")
    {
      ProductName = name;
      this.description = description;
      this.title = title;
    }

    public string CurrencyType { get; set; }
    public string ProductName { get; set; }
    public string title { get; set; }
    public string description { get; set; }
    public decimal PriceInLocalCurrency { get; set; }
    public ProductType PurchaseType { get; set; }
    public string PurchaseResponseData { get; set; }
    public bool RealPrice { get; set; }

    /// <summary>
    /// Ignores the type argument and returns a price with an empty Value and null currency and
    /// numeric text. BillingManager uses this when no provider exists.
    /// </summary>
    public IProductPrice GetProductPrice(Type type)
    {
      return new BaseProductPrice {
        Value = string.Empty
      };
    }
  }
}
