/*
 * Shows the current product's in-game currency price in whichever of the NGUI label and the
 * TextMesh are assigned, refreshing whenever the product model changes.
 */
using UnityEngine;

namespace BillingModule
{
    [AddComponentMenu("ProductController/Component/InAppPriceView")]
    public class PriceCounterProductControllerComponent : ProductControllerComponent
    {
        [SerializeField]
        private UILabel _priceLabel;
        [SerializeField]
        private TextMesh _priceMesh;

        protected override void OnProductModelChanged(BaseProductController sender, ProductModel prevProductModel)
        {
            base.OnProductModelChanged(sender, prevProductModel);

            UpdatePriceView();
        }

        private void UpdatePriceView()
        {
            UDModification currencyModification = null;
            if (Product == null)
                return;
            // Only the first currency modification is used, because the loop breaks after one
            // item; an empty list leaves the view unchanged.
            for (int i = 0; i < Product.inGameCurrencyModifications.Count; i++)
            {
                currencyModification = Product.inGameCurrencyModifications[i];
                break;
            }
            if (currencyModification == null)
                return;

            // field_value is preferred over field_delta and the absolute value is shown, so a
            // delta of -50 with no field_value displays as 50.
            int price = Mathf.Abs(currencyModification.field_value == null ? currencyModification.field_delta.Value : currencyModification.field_value.Value);

            if (_priceMesh != null)
                _priceMesh.text = (price).ToString();
            if (_priceLabel != null)
                _priceLabel.text = (price).ToString();
        }
    }
}
