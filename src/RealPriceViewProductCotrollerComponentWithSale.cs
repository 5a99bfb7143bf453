/*
 * Extends the real-price view with a sale label whose template gets two arguments. {0} is the
 * pre-sale price, computed as price / (1 - sale). {1} is the saving. Both are followed by the
 * currency text taken from the price string.
 */
using System.Text.RegularExpressions;
using BillingModule;
using BillingModule.Price;
using UnityEngine;
using Vexe.Runtime.Extensions;

public class RealPriceViewProductCotrollerComponentWithSale : RealPriceViewProductCotrollerComponent
{
    [SerializeField]
    private UILabel saleLabel;
    [SerializeField]
    private float sale;
    [SerializeField]
    private string saleLabelTemplate;

    protected override void UpdateRealPriceView(string productPrice)
    {
        base.UpdateRealPriceView(productPrice);

        // An empty price blanks the sale label and adds a loader under it as well, after the base
        // class has handled its own labels.
        if (string.IsNullOrEmpty(productPrice))
        {
            saleLabel.text = string.Empty;

            GameObject priceLoaderContainer = saleLabel.gameObject;
            if(_priceLoader != null)
                _createdLoader = NGUITools.AddChild(priceLoaderContainer, _priceLoader);
            return;
        }

        // A price with a decimal point yields digits and fraction; otherwise the first run of
        // digits is used.
        string priceNumberPart = Regex.Match(productPrice, "\\d[0-9]*(\\.[0-9]*)").Value;
        if( priceNumberPart.IsNullOrEmpty() )
            priceNumberPart = Regex.Match(productPrice, "\\d+").Value;
        float priceValue = float.Parse(priceNumberPart);
        string labelTemplate = !string.IsNullOrEmpty(saleLabelTemplate) ? Localization.Get(saleLabelTemplate) : saleLabelTemplate;
        if(sale > 1)
            Debug.Log("Sale should be smaller");
        // For "80 $" with sale 0.2, 80 / 0.8 = 100 and the difference is 20, so the template
        // receives "100 $" and "20 $"; "#.##" drops trailing zeros.
        float oldPriceValue = priceValue / (1 - sale);
        float priceDifference = oldPriceValue - priceValue;
        string currencyPart = Regex.Match(productPrice, "[^0-9.]+").Value;

        saleLabel.text = string.Format(labelTemplate, oldPriceValue.ToString("#.##") + currencyPart, priceDifference.ToString("#.##") + currencyPart);
    }
}
