/*
 * Opens a separate purchase popup for each boost when the player tries to buy it. When that popup
 * closes and the boost's resource is available, the purchase is reported as successful. The popup
 * name is picked by the boost's index in the boosts list. The popup gets the boost through Init,
 * and the close handler reads it back from the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.scripts.inGame.boosts;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;

namespace Assets.scripts.JewelBay.inGame.Boosts
{
    public class JbBoostShop : BoostShop
    {
        /// <summary>
        /// Popup names are matched to the boosts list by index, so both must keep the same order
        /// and this array must be at least as long as that list.
        /// </summary>
        [SerializeField] private string[] boostPurchasingPopups;

        private PopupManager popupManager;

        protected override void Awake()
        {
            base.Awake();
            popupManager = Singleton<PopupManager>.Instance;
        }

        protected override void TryPurchaseBoost(Boost boost)
        {
            base.TryPurchaseBoost(boost);

            int index = boosts.IndexOf(boost);

            if (index >= 0)
            {
                popupManager.OpenPopup(boostPurchasingPopups[index],
                        (popup) => ((JBBoostPurchasingPopup)popup).Init(boost), OnBoostPurchasingPopupClosedEvent);
            }
        }

        private void OnBoostPurchasingPopupClosedEvent(Popup sender)
        {
            JBBoostPurchasingPopup boostPurchasingPopup = (JBBoostPurchasingPopup)sender;

            if (boostPurchasingPopup.Boost.skill.ResourceUserData.IsInfinited ||
                boostPurchasingPopup.Boost.skill.ResourceUserData.Value > 0)
            {
                // Success is reported only when the resource is infinite or its value is above
                // zero; otherwise the closed popup reports nothing.
                StartCoroutine(_OnSuccessBoostPurchasing(boostPurchasingPopup.Boost));
            }
        }

        private IEnumerator _OnSuccessBoostPurchasing(Boost boost)
        {
            yield return null;
            OnSuccessBoostPurchasing(boost);
        }
    }

}

public class JBBoostPurchasingPopup : BaseNGUIPopup
{
    public Boost Boost { get; private set; }

    public void Init(Boost boost)
    {
        this.Boost = boost;
    }
}
