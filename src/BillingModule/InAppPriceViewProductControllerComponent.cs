/*
 * Shows a product's in-game currency price as resource views, with a loader placeholder while no
 * product is set. Awake loads the loader prefab once through CommonAssetBundleManager. Each
 * product change removes the loader instance and the old views. It then either builds price views
 * through BuildPriceView and posts a "ProductController.productShow" event, or, with no product,
 * instantiates the loader under viewRoot.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using UnityEngine;
using AssetBundles;
using Assets.modules.BillingModule_git.ProductControllers.ResourceFactories;
using UnityUtils.GameEventModule;

namespace BillingModule
{
    [AddComponentMenu("ProductController/Component/InAppPriceView")]
    public class InAppPriceViewProductControllerComponent : ProductControllerComponent
    {
        [SerializeField]
        private ResourceViewFactoryMap viewFactoryMap;

        [SerializeField]
        private Transform viewRoot;

        [SerializeField]
        private Color priceLabelColor;

        private GameObject _priceLoader;
        private GameObject _createdLoader;
        /// <summary>
        /// Path without extension. ".prefab" is appended when loading in Awake.
        /// </summary>
        private string _loaderResource = "Prefabs/PriceLoader";

        private List<AbstractResourceView> views = new List<AbstractResourceView>();

        protected override void Awake()
        {
            base.Awake();
            _priceLoader = Singleton<CommonAssetBundleManager>.Instance.LoadResource(_loaderResource + ".prefab") as GameObject;
        }

        protected override void OnProductModelChanged(BaseProductController sender, ProductModel prevProductModel)
        {
            base.OnProductModelChanged(sender, prevProductModel);
            UpdatePriceView();
        }

        private void UpdatePriceView()
        {
            if (_createdLoader != null)
            {
                Destroy(_createdLoader);
            }
            foreach (var view in views)
            {
                // Entries may already be destroyed, and Unity's null check covers that.
                if (view != null)
                {
                    Destroy(view.gameObject);
                }
            }

            if (Product != null)
            {
                if (viewFactoryMap != null)
                {
                    views = new List<AbstractResourceView>(viewFactoryMap.BuildPriceView(Product, viewRoot, priceLabelColor));
                }
                else
                {
                    views = new List<AbstractResourceView>();
                }
                // Posted whenever a product is present, even when no views could be built.
                PostEvent();
            }
            else
            {
                if (viewRoot != null && _priceLoader != null)
                {
                    _createdLoader = NGUITools.AddChild(viewRoot.gameObject, _priceLoader);
                }
                views.Clear();
            }
        }

        private void PostEvent()
        {
            // The event is sent only while the controller is active and enabled. Its args come
            // from the controller's StoreEventArgs, which needs a non-null Product.
            if (productController.isActiveAndEnabled)
            {
                GameEventsArgs args = new GameEventsArgs();
                productController.StoreEventArgs(args);
                productController.eventManager.Notify("ProductController.productShow", args);
            }
        }
    }
}
