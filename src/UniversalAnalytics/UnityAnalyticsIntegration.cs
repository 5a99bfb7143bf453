/*
 * Forwards events and purchases to Unity Analytics; Initialize does nothing. Track turns the
 * string parameters into an object dictionary and adds optionalValue under "value".
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace UniversalAnalytics
{
    public class UnityAnalyticsIntegration : BaseAnalyticsTracker
    {
        public override Analytics TypeAnalytics
        {
            get { return Analytics.UnityAnalytics; }
        }

        public override void Initialize()
        {
        }

        public override void Track(string eventName, Dictionary<string, string> paramObjects, int optionalValue = 0)
        {
            Dictionary<string, object> objectParams = new Dictionary<string, object>();
            if (paramObjects.Count > 10)
            {
                // Only a log entry; all parameters are still passed on.
                DebugConsole.Log("Unity Analytics has limit of 10 params ");
            }
            foreach (KeyValuePair<string, string> keyValue in paramObjects)
            {
                objectParams.Add(keyValue.Key, keyValue.Value);
            }
            // A caller parameter already named "value" makes this Add throw, and a null dictionary
            // fails in the loop above.
            objectParams.Add("value", optionalValue);
            UnityEngine.Analytics.Analytics.CustomEvent(eventName, objectParams);
        }

        public void ExtendedPurchaseTrack(string purchaseId, Currency currency, int price, string reciept = null,
            string signature = null)
        {
            decimal priceDecimal = (decimal)price;
            // Any currency other than IngameCash is reported as "RUB".
            string currencyString = currency == Currency.IngameCash ? "Coins" : "RUB";
            UnityEngine.Analytics.Analytics.Transaction(purchaseId, priceDecimal, currencyString, reciept, signature);
        }

        public override void TrackPurchase(Dictionary<string, string> parameters)
        {
            // All four keys must be present or the indexer throws. The price is parsed with the
            // current culture, then converted from double to decimal.
            double priceDouble = Convert.ToDouble(parameters["realPriceValue"]);
           UnityEngine.Analytics.Analytics.Transaction(parameters["productId"], (decimal)priceDouble, parameters["realPriceCurrency"],
               parameters["reciept"], null);
        }
    }
}
