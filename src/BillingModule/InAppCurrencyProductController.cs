/*
 * Product controller for purchases paid in in-game currency. Every purchase-event args builder
 * from the base class is extended to set isRealCurency to false. StoreEventArgs adds the price
 * delta and the currency model id from the product's currency modifications. The purchase goes to
 * billingManager with typeof(Dictionary<System.Type, int>) as its type argument.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityUtils.GameEventModule;

namespace BillingModule
{
    [AddComponentMenu("ProductController/InAppCurrency", 1)]
    public class InAppCurrencyProductController : BillingManagerProductController
    {
        public override void StoreEventArgs(GameEventsArgs eventArgs)
        {
            base.StoreEventArgs(eventArgs);
            // Each modification writes the same two keys, so with several modifications only the
            // last one's price and currency remain; with none, neither key is set.
            foreach (UDModification currencyModification in Product.inGameCurrencyModifications)
            {
                eventArgs.SetArg("price", currencyModification.field_delta.ToString());
                string currencyID = currencyModification.model_name_id;
                eventArgs.SetArg("currency", currencyID.ToString());
            }
        }

        protected override GameEventsArgs GetCanceledPurchasingEventArgs()
        {
            GameEventsArgs args = base.GetCanceledPurchasingEventArgs();
            args.SetArg("isRealCurency", false);
            return args;
        }

        protected override GameEventsArgs GetFailurePurchasingEventArgs()
        {
            GameEventsArgs args = base.GetFailurePurchasingEventArgs();
            args.SetArg("isRealCurency", false);
            return args;
        }

        protected override GameEventsArgs GetPurchasingRequestEventArgs()
        {
            GameEventsArgs args = base.GetPurchasingRequestEventArgs();
            args.SetArg("isRealCurency", false);
            return args;
        }

        protected override GameEventsArgs GetSuccessPurchasingEventArgs()
        {
            GameEventsArgs args = base.GetSuccessPurchasingEventArgs();
            args.SetArg("isRealCurency", false);
            return args;
        }

        protected override void PurchaseProduct()
        {
            billingManager.PurchseItem(typeof(Dictionary<System.Type, int>), Product, this);
        }
    }
}
