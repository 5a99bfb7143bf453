/*
 * Billing provider for purchases paid in in-game currency. Each InitiatePurchase creates a
 * ModificatorPricePurchase, keeps it in a list while it runs and forwards its outcome to the base
 * events. Dictionary<Type, int> is used as the price type tag throughout.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.BillingModule.Purchase;
using Assets.Modules.utils.singletone;
using BillingModule.Price;
using BillingModule.Purchase;
using UnityEngine;

namespace BillingModule.BiilingProviders
{
    /// <summary>
    /// Провайдер для покупки предметов за деньги внутриигровой валюты
    /// </summary>
    /// 
    internal class LocalCurrencyBillingProvider : BaseBillingProvider
    {
        /// <summary>
        /// Holds each running purchase until its completion or failure handler removes it.
        /// </summary>
        private List<ModificatorPricePurchase> PurchaseTransactions = new List<ModificatorPricePurchase>();

        public LocalCurrencyBillingProvider()
                : base()
        {

        }

        public override void InitiatePurchase(IPurchasableProduct purchasableProduct)
        {
            try
            {
                var purchase = new ModificatorPricePurchase(purchasableProduct);
                PurchaseTransactions.Add(purchase);

                // Handlers are attached before DoPurchase because that method raises its events
                // synchronously.
                purchase.PurchaseComplete += (product, list, transactionObject) =>
                {
                    PurchaseTransactions.Remove(transactionObject as ModificatorPricePurchase);
                    OnPurchaseComplete(product, typeof(Dictionary<Type, int>));
                };

                purchase.PurchaseFailed += (product, list, transactionObject) =>
                {
                    PurchaseTransactions.Remove(transactionObject as ModificatorPricePurchase);
                    OnPurchaseFailed(product, typeof(Dictionary<Type, int>));
                };

                purchase.DoPurchase();
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by a handler, is logged and reported as a
                // failed purchase of the original product.
                Debug.LogException(ex);
                OnPurchaseFailed(purchasableProduct, typeof(Dictionary<Type, int>));
            }
        }

        /// <summary>
        /// Returns null for anything that is not a ProductModel, and raises ProductInformationReady
        /// only when a price was found.
        /// </summary>
        public override IProductPrice GetProductPrice(IPurchasableProduct purchasableProduct)
        {
            ProductModel productModel = (purchasableProduct as ProductModel);
            if (productModel == null) return null;

            IProductPrice price = productModel.GetProductInAppPrice();

            if (price != null)
            {
                OnProductInformationReady(purchasableProduct, price, typeof(Dictionary<Type, int>));
            }

            return price;
        }
    }
}
