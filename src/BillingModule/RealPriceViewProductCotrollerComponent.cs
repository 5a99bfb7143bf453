/*
 * Displays a product's store price string on a TextMesh and an NGUI label, optionally through a
 * format template, and shows a loader prefab under the NGUI label while the price is empty. When
 * the product model changes, it shows any price already attached to the product. It then asks the
 * BillingManager to update product details, passing itself as the IBillingObserver.
 * PurchasableItemInformationObtained applies the same currency rewrites and redraws. Each
 * non-empty update also posts a productShow event for the owning controller.
 */
using System;
using UnityEngine;
using Assets.Modules.utils.singletone;
using UnityUtils.GameEventModule;

namespace BillingModule
{
    [AddComponentMenu("ProductController/Component/RealPriceView")]
    public class RealPriceViewProductCotrollerComponent : ProductControllerComponent, IBillingObserver
    {
        [SerializeField]
        private TextMesh priceLabel;
        [SerializeField]
        private UILabel priceLabel2;
        [SerializeField]
        private bool usePriceLabelTemplate;
        [SerializeField]
        private bool localizePriceLabelPemplate;
        [SerializeField]
        private string priceLabelTemplate;

        protected GameObject _priceLoader;
        protected GameObject _createdLoader;
        string _loaderResource = "Prefabs/PriceLoader";

        private BillingManager billingManager;

        #region ProductController

        protected override void Awake()
        {
            base.Awake();

            // A missing loader resource leaves _priceLoader null, and then no loader is ever
            // created.
            billingManager = (BillingManager) ComponentProvider.GetProviderComponent(typeof (BillingManager));
            _priceLoader = Resources.Load(_loaderResource) as GameObject;
        }

        protected override void OnProductModelChanged(BaseProductController sender, ProductModel prevProductModel)
        {
            base.OnProductModelChanged(sender, prevProductModel);

            if (Product != null)
            {
                Price.IProductPrice price = Product.GetProductPrice(typeof (string));
                if (price != null)
                {
                    string productPriceString = (string) price.Value;
                    // Turns a ruble price ending in ",00" and a no-break space into the " р."
                    // suffix, and replaces the peso sign with PhP.
                    productPriceString = productPriceString.Replace(",00\u00A0₽", " р.");
                    productPriceString = productPriceString.Replace("₱", "PhP");

                    UpdateRealPriceView(productPriceString);
                }

                if (billingManager != null)
                    billingManager.UpdateProductDetails(typeof(string), Product, this);
            }
            else
                UpdateRealPriceView(string.Empty);
        }

        protected virtual void UpdateRealPriceView(string productPrice)
        {
            // The loader from the previous update is destroyed first, so loaders do not pile up on
            // repeated updates.
            if (_createdLoader != null)
                UnityEngine.Object.Destroy(_createdLoader);

            string text;
            if (usePriceLabelTemplate)
            {
                string priceLabelText = localizePriceLabelPemplate ? Localization.Get(priceLabelTemplate) : priceLabelTemplate;
                // priceLabelTemplate is a format string with {0} for the price. Because the
                // template is also applied to an empty price, any template with other text makes
                // text non-empty and suppresses the loader below.
                text = string.Format(priceLabelText, productPrice);
            }
            else
                text = productPrice;

            if (priceLabel != null)
                priceLabel.text = text;

            if (priceLabel2 != null)
            {
                if (string.IsNullOrEmpty(text))
                {
                    priceLabel2.text = String.Empty;

                    GameObject priceLoaderContainer = priceLabel2.gameObject;
                    if (_priceLoader != null)
                        _createdLoader = NGUITools.AddChild(priceLoaderContainer, _priceLoader);
                }
                else
                {
                    priceLabel2.text = text;
                    PostEvent();
                }
            }
        }

        private void PostEvent()
        {
            // The event is posted only while the controller is active and enabled. It is posted
            // again on every non-empty refresh and carries whatever StoreEventArgs puts into the
            // args.
            if (productController.isActiveAndEnabled)
            {
                GameEventsArgs args = new GameEventsArgs(null);
                productController.StoreEventArgs(args);
                productController.eventManager.Notify("ProductController.productShow", args, false);
            }
        }

        #endregion ProductController

        #region IBillingObserver

        public void PurchasableItemInformationObtained(IPurchasableProduct productsInformation, Price.IProductPrice productPrice, Type productType)
        {
            string productPriceString = (string)productPrice.Value;
            productPriceString = productPriceString.Replace(",00\u00A0₽", " р.");
            productPriceString = productPriceString.Replace("₱", "PhP");

            UpdateRealPriceView(productPriceString);
        }

        /// <summary>
        /// Purchase outcomes leave the price view unchanged.
        /// </summary>
        public void PurchaseComplete(IPurchasableProduct productsInformation, Type peoductType)
        {
        }

        public void PurchaseCancelled(IPurchasableProduct productsInformation, Type peoductType)
        {
        }

        public void PurchaseFailed(IPurchasableProduct productsInformation, BillingFailReasons reason, Type peoductType)
        {
        }

        #endregion IBillingObserver
    }
}
