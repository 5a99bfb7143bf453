/*
 * Closes an NGUI popup automatically when purchases on the listed product controllers complete,
 * fail or are canceled. Start subscribes to each non-null controller's events, choosing which
 * events by the three flags. Every handler leads to ClosePopupInvoke, which closes the popup at
 * once or schedules the close on CoroutineRunner after _closeDelay seconds. OnDestroy takes the
 * handlers off again. Controllers added to the list after Start are never hooked up.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using UnityEngine;

namespace Assets.modules.utils.PopupUtils
{
    public class NguiProductPopupAutoCloser : MonoBehaviour
    {
        /// <summary>
        /// The popup that ClosePopup closes. It is read when the close actually runs, so a popup
        /// assigned through TargetPopup during the delay is the one that gets closed.
        /// </summary>
        [SerializeField] 
        private BaseNGUIPopup _targetPopup;

        [SerializeField]
        private List<BillingModule.BaseProductController> _productController;

        /// <summary>
        /// The three flags are read only once, in Start, so changing them later neither adds nor
        /// removes subscriptions.
        /// </summary>
        [SerializeField]
        private bool _closeOnPurchaseFailed = false;

        [SerializeField]
        private bool _closeOnPurchaseCanceled = false;

        [SerializeField]
        private bool _closeOnPurchaseComplete = true;

        /// <summary>
        /// Seconds to wait before closing. Zero or less closes within the same call as the purchase
        /// event.
        /// </summary>
        [SerializeField]
        private float _closeDelay = 1;

        public BaseNGUIPopup TargetPopup
        {
            get { return _targetPopup; }
            set { _targetPopup = value; }
        }

        protected virtual void Start()
        {
            for (int i = 0; i < _productController.Count; i++)
            {
                var controller = _productController[i];

                if (controller != null)
                {
                    if (_closeOnPurchaseComplete)
                    {
                        controller.PurchasingCompleted += OnCompleteClosePopup;
                    }

                    if (_closeOnPurchaseFailed)
                    {
                        controller.PurchasingFailed += OnFailedClosePopup;
                    }

                    if (_closeOnPurchaseCanceled)
                    {
                        controller.PurchasingCanceled += OnCancelClosePopup;
                    }
                }
            }
        }

        protected virtual void OnCompleteClosePopup(BillingModule.BaseProductController productController)
        {
            ClosePopupInvoke();
        }

        protected virtual void OnFailedClosePopup(BillingModule.BaseProductController productController)
        {
            ClosePopupInvoke();
        }

        protected virtual void OnCancelClosePopup(BillingModule.BaseProductController productController)
        {
            ClosePopupInvoke();
        }

        protected virtual void ClosePopupInvoke()
        {
            if (_closeDelay > 0)
            {
                CoroutineRunner.Instance.DelayedCall(ClosePopup, _closeDelay);
            }
            else
            {
                ClosePopup();
            }
        }

        protected virtual void ClosePopup()
        {
            if (TargetPopup == null)
            {
                return;
            }

            TargetPopup.onCloseButton();
        }

        protected virtual void OnDestroy()
        {
            for (int i = 0; i < _productController.Count; i++)
            {
                var controller = _productController[i];

                if (controller != null)
                {
                    // All three handlers are removed whatever the flags were, because removing a
                    // handler that was never added leaves a C# event unchanged.
                    controller.PurchasingCompleted -= OnCompleteClosePopup;
                    controller.PurchasingFailed -= OnFailedClosePopup;
                    controller.PurchasingCanceled -= OnCancelClosePopup;
                }
            }
        }
    }
}
