/*
 * A popup button that hides an optional top panel while its popup is open and shows it again when
 * the popup closes.
 */
using Assets.Modules.PopupManager;
using UnityEngine;

namespace  Assets.scripts.JewelBay.lobby.Controls.Buttons {
    public class CatsShopEnergyButton : PopupButton
    {
        [SerializeField]
        private GameObject topPanel;

        public override void Click()
        {
            // Passing both callbacks ties the panel's visibility to the popup's lifetime. A null
            // topPanel is skipped.
            OpenPopup(PopupResource, OnOpenPopup, OnClosePopup);
        }

        protected virtual void OnOpenPopup(Popup popup)
        {
            if(topPanel != null)
                topPanel.SetActive(false);
        }

        protected virtual void OnClosePopup(Popup popup)
        {
            if (topPanel != null)
                topPanel.SetActive(true);
        }
    }
}
