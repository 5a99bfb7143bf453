/*
 * Opens the configured popup whenever the product controller reports a failed purchase.
 * AbortPurchase also raises PurchasingFailed, so an aborted purchase opens it too.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace BillingModule
{
    [AddComponentMenu("ProductController/Component/PopupOnFail")]
    public class PopupOnFailProductControllerComponent : ProductControllerComponent
    {
        [SerializeField]
        private string popupName = "SyncPopups/BillingFailed/jb_BillingFailedPopup";
        private PopupManager popupManager;

        protected override void Awake()
        {
            base.Awake();
            popupManager = Singleton<PopupManager>.Instance;
        }

        protected override void PurchasingFailed(BaseProductController sender)
        {
            base.PurchasingFailed(sender);
            popupManager.OpenPopup(popupName, null, null, null, null);
        }
    }
}
