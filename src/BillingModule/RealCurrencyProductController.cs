using UnityEngine;
using UnityUtils.GameEventModule;

namespace BillingModule
{
    /// <summary>
    /// Buys its product for real money through the store's billing provider.
    /// </summary>
    [AddComponentMenu("ProductController/RealCurrency", 0)]
    public class RealCurrencyProductController : BillingManagerProductController
    {
        protected override bool IsRealPrice { get { return true; } }

        /// <summary>
        /// When the provider reports that the server applied the product's modifications, they are
        /// not applied again here.
        /// </summary>
        protected override bool ModificationsAppliedOnServerSide
        {
            get { return billingManager.IsRealPriceModificationsAppliedOnServer(); }
        }

        protected override GameEventsArgs GetCanceledPurchasingEventArgs()
        {
            GameEventsArgs args = base.GetCanceledPurchasingEventArgs();
            args.SetArg("isRealCurency", true);
            return args;
        }

        protected override GameEventsArgs GetFailurePurchasingEventArgs()
        {
            GameEventsArgs args = base.GetFailurePurchasingEventArgs();
            args.SetArg("isRealCurency", true);
            return args;
        }

        protected override GameEventsArgs GetPurchasingRequestEventArgs()
        {
            GameEventsArgs args = base.GetPurchasingRequestEventArgs();
            args.SetArg("isRealCurency", true);
            return args;
        }

        protected override GameEventsArgs GetSuccessPurchasingEventArgs()
        {
            GameEventsArgs args = base.GetSuccessPurchasingEventArgs();
            args.SetArg("isRealCurency", true);
            return args;
        }

        protected override void PurchaseProduct()
        {
            // The product type key string selects the real-money purchase path.
            billingManager.PurchseItem(typeof(string), Product, this);
        }
    }
}
