/*
 * A shop tab part. When initialized with its owning popup, it points its auto-closer at that popup
 * and then reports itself initialized. The owning popup reads its trackable product controllers
 * for purchase tracking.
 */
using Assets.modules.utils.PopupUtils;
using BillingModule;
using UnityEngine;

namespace Assets.Modules.PopupManager
{
    [RequireComponent(typeof(NguiProductPopupAutoCloser))]
    public class CatsShopPopupTab : CompositePopupPart
    {
        public NguiProductPopupAutoCloser autoCloser;

        /// <summary>
        /// contains some products marked as trackable
        /// </summary>
        public ProductController[] trackableProductControllers;

        public override void Init(object initParams = null)
        {
            // A missing or non-popup parameter is logged, and the initialized event is still sent,
            // just without setting the auto-closer target.
            if(initParams == null || !(initParams is BaseNGUIPopup))
            {
                Debug.LogError("Param is not popup");
                SendInitializedEvent();
                return;
            }
            autoCloser.TargetPopup = initParams as BaseNGUIPopup;
            SendInitializedEvent();
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset. It fills both
        /// fields from this object and its children.
        /// </summary>
        private void Reset()
        {
            autoCloser = GetComponent<NguiProductPopupAutoCloser>();
            trackableProductControllers = GetComponentsInChildren<ProductController>();
        }
    }
}
