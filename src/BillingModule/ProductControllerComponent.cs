/*
 * Base for add-on behaviours that react to a product controller on the same object. Awake starts
 * Initialize on CoroutineRunner. Initialize waits one frame and subscribes to the controller's
 * model-change and four purchase events. After another frame, it pushes the current model once
 * through OnProductModelChanged, which caches it in Product. Subclasses override the virtual hooks
 * and must call base.OnProductModelChanged to keep Product current.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using UnityEngine;

namespace BillingModule
{
    [RequireComponent(typeof(BaseProductController))]
    public class ProductControllerComponent : MonoBehaviour
    {
        [SerializeField]
        protected BaseProductController productController;

        protected ProductModel Product { get; private set; }

        /// <summary>
        /// Editor Reset fills the reference from the required sibling component.
        /// </summary>
        protected virtual void Reset()
        {
            productController = GetComponent<BaseProductController>();
        }

        protected virtual void Awake()
        {
            	CoroutineRunner.Instance.RunCoroutine (Initialize ());
        }

        private IEnumerator WaitFewFrames()
        {
            // Random.value lies in [0, 1], so this waits 0 to 15 frames.
            int frames = (int)(Random.value * 15);
            while (frames > 0)
            {
                yield return null;
                --frames;
            }
        }

        IEnumerator Initialize()
        {
            // The first frame is skipped before subscribing, and another before the first model
            // push.
            yield return null;
            // Without a controller, nothing is subscribed and Product stays null.
            if(productController != null)
            {
                productController.ProductModelChanged += OnProductModelChanged;
                productController.PurchasingBegan += PurchasingBegan;
                productController.PurchasingCompleted += PurchasingCompleted;
                productController.PurchasingFailed += PurchasingFailed;
                productController.PurchasingCanceled += PurchasingCanceled;
                yield return null;
                OnProductModelChanged(productController, null);
            }
        }

        protected virtual void OnProductModelChanged(BaseProductController sender, ProductModel prevProductModel)
        {
            Product = productController.Product;
        }

        protected virtual void PurchasingBegan(BaseProductController sender)
        {
        }

        protected virtual void PurchasingCompleted(BaseProductController sender)
        {
        }

        protected virtual void PurchasingFailed(BaseProductController sender)
        {
        }

        protected virtual void PurchasingCanceled(BaseProductController sender)
        {
        }
    }
}
