/*
 * Routes each boost purchase through a product controller matched to it by position.
 * TryPurchaseBoost remembers the pending boost and runs the base logic. It then asks the
 * controller at the same index in boostPurchasing as the boost's index in boosts. When any
 * controller reports completion, the pending boost's resource decides whether the success handler
 * runs one frame later. Handlers added in Awake are removed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;

using UnityEngine;

using BillingModule;



using UnityUtils.GameEventModule;

using UniversalAnalytics;


namespace Assets.scripts.JewelBay.inGame.Boosts {
    public class ProductControllersBoostShop : Assets.scripts.inGame.boosts.BoostShop {

        /// <summary>
        /// Must be ordered in parallel with boosts: entry i is the controller used to buy
        /// boosts[i].
        /// </summary>
        [SerializeField]
        private BaseProductController[] boostPurchasing;
        /// <summary>
        /// Pending boost. TryPurchaseBoost sets it, and the completion handler clears it.
        /// </summary>
        private Boost _boost = null;


        protected override void Awake() {
            foreach(BaseProductController pControllers in boostPurchasing) {
                pControllers.PurchasingCompleted += OnBoostPurchasingComplete;
            }

            base.Awake();
        }

        protected override void OnDestroy() {
            foreach(BaseProductController pControllers in boostPurchasing) {
                pControllers.PurchasingCompleted -= OnBoostPurchasingComplete;
            }
            base.OnDestroy();
        }

        protected override void TryPurchaseBoost(Boost boost) {
            _boost = boost;

            base.TryPurchaseBoost(boost);

            // A boost missing from boosts gives -1, so no controller is asked.
            int i = boosts.IndexOf(boost);
            if(i >= 0) {
                boostPurchasing[i].TryPurchseProduct();
            }
        }

        private void OnBoostPurchasingComplete(BaseProductController sender) {
            // The sender is not checked. Success is judged on the pending boost's resource: it
            // counts as bought if the resource is infinite or above zero.
            if(_boost.skill.ResourceUserData.IsInfinited || _boost.skill.ResourceUserData.Value > 0) {
                StartCoroutine(_OnSuccessBoostPurchasing(_boost));
            }

            // Cleared whether or not success was reported; the coroutine keeps its own reference
            // to the boost.
            _boost = null;
        }

        private IEnumerator _OnSuccessBoostPurchasing(Boost boost) {
            // Waits one frame before calling the base success handler.
            yield return null;
            OnSuccessBoostPurchasing(boost);
        }

    }

}
