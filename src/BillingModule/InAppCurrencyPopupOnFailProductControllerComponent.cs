/*
 * Opens a currency purchase popup when a product purchase fails, choosing the popup from the
 * in-game currencies the product modifies.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.Shares;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BillingModule
{
    [AddComponentMenu("ProductController/Component/InAppCurrencyPopupOnFail")]
    public class InAppCurrencyPopupOnFailProductControllerComponent : ProductControllerComponent
    {
        protected CurrencyPopupController _coinsPopupController;

        protected override void Awake()
        {
            base.Awake();
            // The popup controller is taken from its singleton once in Awake and reused on every
            // failure.
            _coinsPopupController = Assets.Modules.utils.singletone.Singleton<CurrencyPopupController>.Instance;
        }

        protected override void PurchasingFailed(BaseProductController sender)
        {
            base.PurchasingFailed(sender);

            // Gold is checked first, so a product modifying both gold and coins opens the gold
            // popup; one modifying neither only logs a warning.
            if (GetResourceCount(Product.inGameCurrencyModifications, "gold") > 0)
            {
                _coinsPopupController.OpenGoldsPopup(analyticsContext: sender.context);
            }
            else if (GetResourceCount(Product.inGameCurrencyModifications, "coins") > 0)
            {
                _coinsPopupController.OpenCoinsPopup(analyticsContext: sender.context);
            }
            else
            {
                Debug.LogWarning(string.Format("unknown resource"));
            }
        }

        /// <summary>
        /// Counts matching modifications, not amounts: a product with two gold entries returns 2
        /// whatever their values.
        /// </summary>
        private int GetResourceCount(List<UDModification> modifications, string targetResource)
        {
            var result = 0;
            for (var i = 0; i < modifications.Count; ++i)
            {
                var modification = modifications[i];
                if (string.Equals(modification.model_name_id, targetResource))
                {
                    ++result;
                }
            }
            return result;
        }
    }
}
