/*
 * Starts a store purchase for a boost through the product controller at the boost's index. When
 * any controller reports completion, success is confirmed if the boost's resource is now infinite
 * or above zero. The boost being bought is kept in _boost between the request and the completion
 * callback, which then clears it.
 */
using Assets.scripts.inGame.boosts;
using BillingModule;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.JewelBay.inGame.Boosts
{
    public class JbProductControllersBoostShop : BoostShop
    {
        [SerializeField] private BaseProductController[] boostPurchasing;

        /// <summary>
        /// Only one pending boost is tracked; a second TryPurchaseBoost call overwrites it.
        /// </summary>
        private Boost _boost;

        protected override void Awake()
        {
            foreach (var bProductController in boostPurchasing)
            {
                bProductController.PurchasingCompleted += OnBoostPurchasingComplete;
            }

            base.Awake();
        }

        protected override void OnDestroy()
        {
            foreach (var bProductController in boostPurchasing)
            {
                bProductController.PurchasingCompleted -= OnBoostPurchasingComplete;
            }

            base.OnDestroy();
        }

        protected override void TryPurchaseBoost(Boost boost)
        {
            _boost = boost;
            base.TryPurchaseBoost(boost);

            int index = boosts.IndexOf(boost);

            if (index >= 0)
            {
                // Controllers are matched to boosts by index, so boostPurchasing must follow the
                // order of boosts.
                boostPurchasing[index].TryPurchseProduct();
            }
        }

        private void OnBoostPurchasingComplete(BaseProductController sender)
        {
            if (_boost.skill.ResourceUserData.IsInfinited || _boost.skill.ResourceUserData.Value > 0)
            {
                StartCoroutine(_OnSuccessBoostPurchasing(_boost));
            }

            _boost = null;
        }

        private IEnumerator _OnSuccessBoostPurchasing(Boost boost)
        {
            yield return null;
            OnSuccessBoostPurchasing(boost);
        }
    }
}
