/*
 * On click, opens the golds popup through the shared currency popup controller. Every object in
 * objectsToHide is deactivated when the popup opens and activated again when it closes.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.Shares;
using Assets.scripts.JewelBay.Controls;
using UnityEngine;

namespace Assets.scripts.JewelBay.lobby.Controls.Buttons {
    public class GoldsPopupButton : ButtonControl
    {
        public GameObject[] objectsToHide;
        public override void Click()
        {
            Singleton<CurrencyPopupController>.Instance.OpenGoldsPopup(OnPopupOpened, OnPopupClosed, null, "UserAction");
        }

        void OnPopupOpened(Popup p)
        {
            for(int i = 0; i < objectsToHide.Length; i++) {
                objectsToHide[i].SetActive(false);
            }

        }
        /// <summary>
        /// Reactivates every listed object, whatever state it was in before the popup opened.
        /// </summary>
        void OnPopupClosed( Popup p)
        {
            for (int i = 0; i < objectsToHide.Length; i++)
            {
                objectsToHide[i].SetActive(true);
            }
        }
    }
}
