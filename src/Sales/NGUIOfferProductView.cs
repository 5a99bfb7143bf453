/*
 * Writes one discount text to every NGUI label in an inspector-assigned array, skipping a null
 * array and null entries, as the product view's discount hook.
 */
using UnityEngine;

namespace Sales
{
    public class NGUIOfferProductView : OfferProductView
    {
        public UILabel[] discountLabels;

        protected override void SetDiscountLabelsText(string discountText)
        {
            if (discountLabels == null)
            {
                return;
            }

            for (int i = 0; i < discountLabels.Length; i++)
            {
                if (discountLabels[i] != null)
                {
                    discountLabels[i].text = discountText;
                }
            }
        }
    }
}
