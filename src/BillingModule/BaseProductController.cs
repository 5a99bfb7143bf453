/*
 * Abstract Unity base for a component that holds one ProductModel and runs purchases of it. The
 * model is set directly through Product, or looked up by name in the GE manager's model manager,
 * either on request or in Awake from defaultProductName. Every change of model goes through
 * UpdateProduct(ProductModel), which runs the OnProductChanged hook and then raises
 * ProductModelChanged. Subclasses supply the purchase flow, its state flags and its events. The
 * nested Events class holds the string names and argument keys for purchase-stage game events.
 */
using System;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityUtils.GameEventModule;

namespace BillingModule {

    public abstract class BaseProductController : MonoBehaviour {

        /// <summary>
        /// Name and argument-key constants for the purchase-stage game events; each stage has its
        /// own isRealCurency key, and the shared Args hold keys for product, popup, price and
        /// currency values.
        /// </summary>
        public static class Events {
            public static class CanceledPurchasing {
                public const string name = "ProductController.canceledPurchasing";

                public static class Args {
                    public const string isRealCurency = "isRealCurency";
                }
            }

            public static class FailurePurchasing {
                public const string name = "ProductController.failurePurchasing";

                public static class Args {
                    public const string isRealCurency = "isRealCurency";
                }
            }

            public static class PurchasingRequest {
                public const string name = "ProductController.purchasingRequest";

                public static class Args {
                    public const string isRealCurency = "isRealCurency";
                }
            }

            public static class SuccessPurchasing {
                public const string name = "ProductController.successPurchasing";

                public static class Args {
                    public const string isRealCurency = "isRealCurency";
                }
            }

            public static class TryPurchaseEvent {
                public const string name = "ProductController.tryPurchase";

                public static class Args {
                    public const string isRealCurency = "isRealCurency";
                }
            }

            public static class Args {
                public const string productName = "productName";
                public const string popupOpenID = "popupOpenID";
                public const string price = "price";
                public const string currency = "currency";
                public const string priceString = "priceString";
            }
        }

        /// <summary>
        /// Game Event manager
        /// </summary>
        protected GameEventManager _eventManager;
        /// <summary>
        /// Fetched lazily from ComponentProvider and cached; a null result is not cached, so later
        /// reads look it up again, as geManager below also does.
        /// </summary>
        public GameEventManager eventManager {
            get {
                if (_eventManager == null) {
                    _eventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
                }

                return this._eventManager;
            }
        }

        /// <summary>
        /// This param is true if we load product model without product model manager.
        /// </summary>
        public bool InitOnAwake = true;
        
        [Header("Product model"), SerializeField]
        protected string defaultProductName;
        /// <summary>
        /// Метка для аналитики: "откуда" будет открыт попап, если покупка провалится
        /// </summary>
        [Tooltip("Метка для аналитики: \"откуда\" будет открыт попап, если покупка провалится")]
        public string context;

        /// <summary>
        /// Используется при замене модели в контроллере.
        /// prodoctModel - старая модель
        /// </summary>
        public event Action<BaseProductController, ProductModel> ProductModelChanged;

        /// <summary>
        /// Set by the Product setter and by UpdateProduct(string); once true, Awake no longer loads
        /// defaultProductName.
        /// </summary>
        protected bool isProductModelInited;
        protected ProductModel product;
        public virtual ProductModel Product {
            get { return product; }
            set {
                // Assigning, even null, marks the model as chosen, so a later Awake will not load
                // the default over it.
                isProductModelInited = true;
                UpdateProduct(value);
            }
        }

        AbstractGEManager _geManager;
        protected AbstractGEManager geManager {
            get {
                if (_geManager == null) {
                    _geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
                }

                return _geManager;
            }
        }

        /// <summary>
        /// Copies only the default product name; the current model, context and InitOnAwake stay as
        /// they are.
        /// </summary>
        public virtual void InitInspector(BaseProductController srcProductController) {
            this.defaultProductName = srcProductController.defaultProductName;
        }

        /// <summary>
        /// Callers such as CollectableLifesQuestLogController subscribe to PurchasingCompleted and
        /// PurchasingFailed before calling TryPurchseProduct.
        /// </summary>
        public abstract event Action<BaseProductController> PurchasingBegan;
        public abstract event Action<BaseProductController> PurchasingCompleted;
        public abstract event Action<BaseProductController> PurchasingFailed;
        public abstract event Action<BaseProductController> PurchasingCanceled;

        public abstract bool IsPurchasing { get; }
        public abstract bool IsPurchasingCompleted { get; }

        /**
         * Загружает модель продукта по его имени
         */
        public virtual void UpdateProduct(string productName) {
            isProductModelInited = true;
            // The "as" cast gives null when no model of that name exists or it is not a
            // ProductModel, and that null is stored like any other model.
            ProductModel productModel = geManager.getModelManager().getModelByName(typeof(ProductModel), productName) as ProductModel;
            UpdateProduct(productModel);
        }

        protected virtual void Awake() {
            // Loads the default only when nothing assigned a model earlier, InitOnAwake is on and
            // a name is set.
            if (!isProductModelInited && InitOnAwake && !string.IsNullOrEmpty(defaultProductName)) {
                UpdateProduct(defaultProductName);
            }
        }

        /// <summary>
        /// Обновляет модель в контроллере, оповещает когторый это необходимо 
        /// об обновлении.
        /// </summary>
        protected virtual void UpdateProduct(ProductModel newProduct) {
            // Reference comparison: assigning the model already held raises neither the hook nor
            // the event.
            if (product == newProduct) {
                return;
            }

            var prevProduct = product;
            product = newProduct;
            // The hook runs before ProductModelChanged, so subclasses update first; both already
            // see the new model in product, with the old one passed as prevProduct.
            OnProductChanged(prevProduct);

            if (ProductModelChanged != null) {
                ProductModelChanged.Invoke(this, prevProduct);
            }
        }

        protected virtual void OnProductChanged(ProductModel prevProduct) {
            
        }

        public virtual void StoreEventArgs(GameEventsArgs eventArgs){ }
       
        public abstract void TryPurchseProduct();
        public abstract bool IsPurchaseAvailable();
        public abstract void AbortPurchase();

        /// <summary>
        /// Defaults for subclasses to override; nothing in this class reads them.
        /// </summary>
        protected virtual bool LockUIDuringPurchase {
            get { return true; }
        }

        protected virtual bool ModificationsAppliedOnServerSide {
            get { return false; }
        }
    }
}
