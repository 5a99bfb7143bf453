/*
 * View for one offer product. Setup fills the discount text, hands the discounted and optional
 * full-price product models to their controllers, and builds an icon under iconParent. The
 * purchase button defers to productController. OnOfferBought swaps the visibility of the listed
 * objects.
 */
using System;
using AssetBundles;
using BillingModule;
using UnityEngine;

namespace Sales
{
    public abstract class OfferProductView : MonoBehaviour
    {
        public RealCurrencyProductController productController;
        public RealCurrencyProductController fullPriceProductController;
        public Transform iconParent;

        public GameObject[] objectsToShowOnBought;
        public GameObject[] objectsToHideOnBought;

        [NonSerialized]
        public OfferProduct offerProduct = null;

        protected abstract void SetDiscountLabelsText(string discountText);

        public void Setup(OfferProduct offerProduct)
        {
            this.offerProduct = offerProduct;

            SetDiscountLabelsText(offerProduct.LocalizedDiscountBlobText);

            // productController has no null check here, unlike fullPriceProductController and
            // iconParent, so it must be assigned.
            productController.Product = offerProduct.productModel;

            //on the discount icon full price will be shown, so we need to set it separately
            if (fullPriceProductController != null)
            {
                fullPriceProductController.Product = offerProduct.fullPriceProductModel;
            }

            //icon creation
            if (iconParent != null)
            {
                ProductIconFactory.CreateIcon(offerProduct, iconParent);
            }
        }

        public void OnPurchaseButtonClicked()
        {
            // A purchase is only attempted when the controller reports it available; otherwise the
            // click does nothing.
            if (productController.IsPurchaseAvailable() == false)
            {
                return;
            }

            productController.TryPurchseProduct();
        }

        public void OnOfferBought()
        {
            // Hiding runs before showing, so an object listed in both arrays ends up active.
            for (int i = 0; i < objectsToHideOnBought.Length; i++)
            {
                objectsToHideOnBought[i].SetActive(false);
            }

            for (int i = 0; i < objectsToShowOnBought.Length; i++)
            {
                objectsToShowOnBought[i].SetActive(true);
            }
        }
    }
}
