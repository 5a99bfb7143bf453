/*
 * Performs a purchase paid in in-game currency. The constructor takes the product as a
 * ProductModel and fetches the game entity manager from ComponentProvider. DoPurchase asks the
 * user data manager whether the product's inGameCurrencyModifications can be applied, applies them
 * if so, and reports through PurchaseComplete or PurchaseFailed. Each event passes the product,
 * the modification list and this purchase object, so a listener can tell which transaction
 * finished. Both events are raised synchronously inside DoPurchase, so handlers must be attached
 * before it is called.
 */
using System;
using System.Collections.Generic;
using BillingModule;
using BillingModule.Purchase;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Assets.Modules.BillingModule.Purchase
{
    /// <summary>
    /// Класс покупки товара во внутриигровой валюте
    /// </summary>
    /// 
    public class ModificatorPricePurchase : IPurchase<List<UDModification>>
    {
        private ProductModel _productModel;
        private AbstractGEManager gameEntityManager;

        public ModificatorPricePurchase(IPurchasableProduct product)
        {
            _productModel = GetProductModelFromPurchasableProduct(product);
            gameEntityManager = (AbstractGEManager) ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        }

        /// <summary>
        /// Получение объекта модели товара из объекта общения с провайдером
        /// </summary>
        /// <param name="purchasableProduct"></param>
        /// <returns></returns>
        private ProductModel GetProductModelFromPurchasableProduct(IPurchasableProduct purchasableProduct)
        {
            ProductModel productModel = null;

            // Null input, or any IPurchasableProduct that is not a ProductModel, yields null,
            // which makes DoPurchase fail later rather than throw here.
            if (purchasableProduct == null || (productModel = (purchasableProduct as ProductModel)) == null)
            {
                return null;
            }

            return productModel;
        }

        private void OnPurchaseFailed(IPurchasableProduct purchasableProduct, List<UDModification> priceList)
        {
            if (PurchaseFailed != null)
                PurchaseFailed(purchasableProduct, priceList, this);
        }

        private void OnPurchaseComplete(IPurchasableProduct purchasableProduct, List<UDModification> priceList)
        {
            if (PurchaseComplete != null)
                PurchaseComplete(purchasableProduct, priceList, this);
        }

        #region Интерфейс IPurchase

        //Событие успешной покупки
        public event Action<IPurchasableProduct, List<UDModification>, IPurchase<List<UDModification>>> PurchaseComplete;
        //Событие неудачной покупки
        public event Action<IPurchasableProduct, List<UDModification>, IPurchase<List<UDModification>>> PurchaseFailed;

        public virtual void DoPurchase()
        {
            if (_productModel == null)
            {
                Debug.LogWarning("_productModel == null");
                // With no product model the failure carries a null product and a null modification
                // list.
                OnPurchaseFailed(_productModel, null);
                return;
            }

            //Проверяем можно ли применить модификации на пользователе
            AbstractGEUserDataManager udManager = gameEntityManager.getUserDataManager();

            // The check comes before applying, so on failure the user's data is left unchanged and
            // the list that could not be applied is reported.
            if (udManager.checkUDModificationsApplaying(_productModel.inGameCurrencyModifications) == false)
            {
                OnPurchaseFailed(_productModel, _productModel.inGameCurrencyModifications);
                return;
            }

            // Modifications are applied only after a successful check, and completion reports the
            // same list that was applied.
            udManager.applayUDModifications(_productModel.inGameCurrencyModifications, false, false, false);
            OnPurchaseComplete(_productModel, _productModel.inGameCurrencyModifications);
        }
        #endregion
    }
}
