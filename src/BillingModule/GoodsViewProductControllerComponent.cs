/*
 * Shows a product's reward modifications as resource views under viewRoot. On each product-model
 * change it destroys the previously built views and rebuilds them through
 * ResourceViewFactoryMap.BuildProductRewardView, tinting labels with amountLabelColor. With no
 * product, the list is just emptied.
 */
using Assets.modules.BillingModule_git.ProductControllers.ResourceFactories;
using Assets.scripts.JewelBay.lobby;
using System.Collections.Generic;
using UnityEngine;

namespace BillingModule
{
    [AddComponentMenu("ProductController/Component/GoodsView")]
    public class GoodsViewProductControllerComponent : ProductControllerComponent
    {
        [SerializeField]
        protected ResourceViewFactoryMap viewFactoryMap;

        [SerializeField]
        protected Transform viewRoot;

        [SerializeField]
        protected Color amountLabelColor;

        protected List<AbstractResourceView> views = new List<AbstractResourceView>();

        protected override void OnProductModelChanged(BaseProductController sender, ProductModel prevProductModel)
        {
            base.OnProductModelChanged(sender, prevProductModel);
            UpdatePriceView();
        }

        protected void UpdatePriceView()
        {
            foreach (var view in views)
            {
                // Old view objects are destroyed first, so repeated model changes don't stack
                // duplicate views under viewRoot.
                Destroy(view.gameObject);
            }
            if (Product != null)
            {
                views = new List<AbstractResourceView>(viewFactoryMap.BuildProductRewardView(Product, viewRoot, amountLabelColor));
            }
            else
            {
                views.Clear();
            }
        }
    }
}
