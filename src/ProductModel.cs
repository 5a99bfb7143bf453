/*
 * Game model of a sellable product that also serves as the IPurchasableProduct handed to billing
 * providers. It carries display fields bound by ModelField attributes and two modification lists.
 * One list is delegated to a modifications behaviour, SimpleProductModificationsBehaviour by
 * default, and its ApplicableModifications are what real-money completion applies. The other list
 * is held directly and is spent by in-game currency purchases. GetProductPrice picks a price by
 * type tag: Dictionary<Type, int> gives the in-game price, string the real price, and any other
 * type null.
 */
using System;
using System.Collections.Generic;
using BillingModule;
using BillingModule.Price;
using UnityEngine.Purchasing;

/// <summary>
/// модель продукта (товара) под разную валюту
/// </summary>
public class ProductModel : GEModel, BillingModule.IPurchasableProduct
{
    GEM.ProductModificationsBehaviour modificationsBehaviour;

    public ProductModel(int id, string name)
        : this(id, name, new GEM.SimpleProductModificationsBehaviour())
    {
    }

    public ProductModel(int id, string name, GEM.ProductModificationsBehaviour modificationsBehaviour)
        : base(id, name)
    {
        // ProductName starts equal to the model name, which BaseBillingProvider uses to find this
        // model again by name.
        ProductName = name;

        //Initializing fields
        description = string.Empty;
        image = string.Empty;
        // Starting with an empty list means an in-game purchase of an unconfigured product checks
        // and applies nothing rather than meeting null.
        this.inGameCurrencyModifications = new List<UDModification>();

        this.modificationsBehaviour = modificationsBehaviour;
    }

    [ModelField("title")]
    public string title { get; set; }

    [ModelField("description")]
    public string description { get; set; }

    [ModelField("image")]
    public string image { get; set; }

    public bool RealPrice
    {
        get;
        set;
    }

    /// <summary>
    /// Список ресурсов которые покупает игрок
    /// </summary>
    public List<UDModification> modifications
    {
        get
        {
            // Both modification properties go through the behaviour, so what
            // ApplicableModifications returns depends on the behaviour passed to the constructor.
            return modificationsBehaviour.Modifications;
        }
        set
        {
            modificationsBehaviour.Modifications = value;
        }
    }

    public List<UDModification> ApplicableModifications
    {
        get
        {
            return modificationsBehaviour.ApplicableModifications;
        }
    }

    /// <summary>
    /// Список ресурсов которые покупает игрок за внутриигровую валюту
    /// </summary>
    public List<UDModification> inGameCurrencyModifications
    {
        get;
        set;
    }


    /// <summary>
    /// Информация о цене товара
    /// </summary>
    public ProductPriceModel Price
    {
        get;
        set;
    }

    /// <summary>
    /// Цена товара в валюте
    /// </summary>
    /// <returns></returns>
    private IProductPrice GetRealPrice()
    {
        if (Price == null)
        {
            // Without price data the real price is "0" with an empty currency name.
            return new BaseProductPrice
            {
                CurrencyName = string.Empty,
                Value = "0",
                NumericValue = "0"
            };
        }
        else
        {
            // For price "1.99" and currency "USD", Value becomes "1.99 USD" and NumericValue
            // "1.99".
            return new BaseProductPrice
            {
                CurrencyName = Price.currency,
                Value = Price.price + " " + Price.currency,
                NumericValue = Price.price
            };
        }
    }

    /// <summary>
    /// Цена товара во внутриигровой валюте
    /// </summary>
    /// <returns></returns>
    private IProductPrice GetInAppPrice()
    {
        // Each call returns a new price with an empty currency name and an empty Dictionary<Type,
        // int> as its value.
        return new BaseProductPrice
        {
            CurrencyName = string.Empty,
            Value = new Dictionary<Type, int>()
        };
    }

    public string ProductName { get; set; }

    public decimal PriceInLocalCurrency { get; set; }

    public ProductType PurchaseType { get; set; }

    public string PurchaseResponseData { get; set; }

    public virtual IProductPrice GetProductPrice(Type priceType)
    {
        // Equals compares exact types, so only these two tags are recognised and anything else
        // returns null.
        if (priceType.Equals(typeof(Dictionary<Type, int>)))
        {
            return GetInAppPrice();
        }
        else if (priceType.Equals(typeof(string)))
        {
            return GetRealPrice();
        }

        return null;
    }

    /// <summary>
    /// Возвращает цну за товар во внутриигровой валюте
    /// </summary>
    /// <returns></returns>
    public virtual IProductPrice GetProductInAppPrice()
    {
        // Gives the same result as GetProductPrice with the Dictionary<Type, int> tag.
        return GetInAppPrice();
    }
}
