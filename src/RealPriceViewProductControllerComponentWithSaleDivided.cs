/*
 * Extends the real-price view with an old-price label. The old price is the shown price divided by
 * (1 - sale), written through a localized template. While the price is empty, a loader is shown on
 * that label.
 */
using BillingModule;
using BillingModule.Price;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Vexe.Runtime.Extensions;

public class RealPriceViewProductControllerComponentWithSaleDivided : RealPriceViewProductCotrollerComponent
{
    [SerializeField]
    private UILabel oldPriceLabel;
    [SerializeField]
    private float sale;
    [SerializeField]
    private string oldPriceTemplate;

    protected override void UpdateRealPriceView(string productPrice)
    {
        base.UpdateRealPriceView(productPrice);

        if (string.IsNullOrEmpty(productPrice))
        {
            oldPriceLabel.text = String.Empty;

            GameObject priceLoaderContainer = oldPriceLabel.gameObject;
            if (_priceLoader != null)
                _createdLoader = NGUITools.AddChild(priceLoaderContainer, _priceLoader);
            return;
        }

        // The number is taken as digits followed by a decimal point, or else as the first run of
        // digits; "299 р." has no point after its digits, so "299" is used.
        string priceNumberPart = Regex.Match(productPrice, "\\d[0-9]*(\\.[0-9]*)").Value;
        if (priceNumberPart.IsNullOrEmpty())
            priceNumberPart = Regex.Match(productPrice, "\\d+").Value;
        float priceValue = float.Parse(priceNumberPart);
        string labelTemplate = !string.IsNullOrEmpty(oldPriceTemplate) ? Localization.Get(oldPriceTemplate) : oldPriceTemplate;
        if (sale > 1)
            Debug.Log("Sale should be smaller");
        // With sale 0.25 and price "79.99 USD", 79.99 / 0.75 = 106.653 is formatted as 106.65. It
        // is followed by " USD", the first run of characters that are neither digits nor dots.
        float oldPriceValue = priceValue / (1 - sale);
        string currencyPart = Regex.Match(productPrice, "[^0-9.]+").Value;

        oldPriceLabel.text = string.Format(labelTemplate, oldPriceValue.ToString("#.##") + currencyPart);
    }
}
