/*
 * Billing provider that completes every non-null purchase at once, with no store involved, using
 * string as the price type tag so the product's real price is used. On completion it first fires a
 * GameEventManager event, if that manager is available. The event carries the price, currency, a
 * random 25-digit transaction ID, empty receipt fields and the product name. After that the base
 * completion logic runs. The nested Events constants name that event and its argument keys.
 */
using System;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityUtils.GameEventModule;

namespace BillingModule.BiilingProviders
{
    public class TestBillingProvider : BaseBillingProvider
    {
        public TestBillingProvider()
            : base()
        {
            
        }

        public override void InitiatePurchase(IPurchasableProduct purchasableProduct)
        {
            if (purchasableProduct == null) return;
            
            OnPurchaseComplete(purchasableProduct, typeof(string));
        }

        public override Price.IProductPrice GetProductPrice(IPurchasableProduct purchaseProduct)
        {
            // For a ProductModel the string tag selects the real price, which is "0" with an empty
            // currency when no Price is set.
            return purchaseProduct.GetProductPrice(typeof(string));
        }
        
        private string GetTransactionID()
        {
            string transationID = string.Empty;
            // A new Random is created on each call, and the loop appends 25 digits in the range 0
            // to 9, so the ID is always 25 characters long.
            System.Random rand = new System.Random();
            for (int i = 0; i < 25; i++)
            {
                transationID += rand.Next(0, 10).ToString();
            }

            return transationID;
        }

        protected override void OnPurchaseComplete(IPurchasableProduct product, Type productType)
        {
            var provider = ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            if (provider != null)
            {
                GameEventsArgs fireAthributionEventArgs = new GameEventsArgs(null);
                // For a ProductModel with price "1.99" and currency "USD", Value and so this
                // argument is "1.99 USD", while the currency argument is "USD".
                fireAthributionEventArgs.SetArg(Events.SuccessPurchasing.Args.realPriceValue, GetProductPrice(product).Value.ToString());
                fireAthributionEventArgs.SetArg(Events.SuccessPurchasing.Args.realPriceCurrency, GetProductPrice(product).CurrencyName);
                fireAthributionEventArgs.SetArg(Events.SuccessPurchasing.Args.transactionId, GetTransactionID());
                fireAthributionEventArgs.SetArg(Events.SuccessPurchasing.Args.reciept, string.Empty);
                fireAthributionEventArgs.SetArg(Events.SuccessPurchasing.Args.originalPurchaseJson, string.Empty);
                fireAthributionEventArgs.SetArg(Events.SuccessPurchasing.Args.productId, product.ProductName);

                var gameEventManager = (provider as GameEventManager);
                // The event name is registered before notifying, so the event exists even on its
                // first purchase.
                gameEventManager.Notify(gameEventManager.RegisterGameEvent(Events.SuccessPurchasing.name), fireAthributionEventArgs, false);
            }

            // The base runs after the event, so when PurchaseComplete has no listener the
            // product's modifications are applied only after the event has fired.
            base.OnPurchaseComplete(product, productType);
        }
        
        #region Ивенты 

        public static class Events
        {
            public static class SuccessPurchasing
            {
                public const string name = "TestBillingProvider.successPurchasing";

                public static class Args
                {
                    public const string realPriceValue = "realPriceValue";
                    public const string realPriceCurrency = "realPriceCurrency";
                    public const string transactionId = "transactionId";
                    public const string reciept = "reciept";
                    public const string originalPurchaseJson = "originalPurchaseJson";
                    public const string productId = "productId";

                }
            }
        }

        #endregion
    }
}
