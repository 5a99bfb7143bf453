/*
 * Builds resource view objects for a product's modifications by choosing a ResourceViewFactory
 * whose _resourceName equals the modification's model_name_id. The sequence overload skips null
 * modifications and builds that yield no view. The single overload rejects model types not
 * assignable to ResourceModel. For "infinite_until" modifications, it reduces the amount to a
 * coarse day, hour or minute count and searches infiniteResourceViewFactories before falling back
 * to _resourceViewFactories. BuildPriceView and BuildProductRewardView feed the product's
 * inGameCurrencyModifications or modifications into the same path.
 */
using BillingModule;
using System;
using System.Collections.Generic;
using Assets.scripts.JewelBay.lobby;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using UnityEngine;

namespace Assets.modules.BillingModule_git.ProductControllers.ResourceFactories
{
    public class ResourceViewFactoryMap : MonoBehaviour
    {
        /// <summary>
        /// Fallback table, searched for every modification. It is also searched when an
        /// "infinite_until" modification has no match in the infinite table.
        /// </summary>
        public Assets.scripts.JewelBay.lobby.ResourceViewFactory[] _resourceViewFactories;

        /// <summary>
        /// Searched first, and only, for modifications whose field_name is "infinite_until".
        /// </summary>
        public ResourceViewFactory[] infiniteResourceViewFactories;

        /// <summary>
        /// Always returns a list, possibly empty. The modifications sequence itself must not be
        /// null, because the foreach would throw.
        /// </summary>
        public virtual IEnumerable<AbstractResourceView> BuildModificationView(
            IEnumerable<UDModification> modifications, Transform parent, Color? labelColor = null)
        {
            List<AbstractResourceView> views = new List<AbstractResourceView>();
            foreach (var modification in modifications)
            {
                if (modification == null)
                {
                    continue;
                }

                var view = BuildModificationView(modification, parent, labelColor);
                if (view != null)
                {
                    views.Add(view);
                }
            }

            return views;
        }

        public virtual ResourceView BuildModificationView(
            UDModification modification, Transform parent, Color? labelColor = null)
        {
            // On a UnityEngine.Object, `this == null` is true once the component has been
            // destroyed. In that case nothing is built.
            if (this == null || modification == null || modification.modelType == null)
            {
                return null;
            }
            if (!typeof(ResourceModel).IsAssignableFrom(modification.modelType))
            {
                Debug.LogWarning(string.Format("modelType({0}) is not resource", modification.modelType.Name));
                return null;
            }
            if (modification.model_name_id == null)
            {
                Debug.LogWarning(string.Format("model_name_id is null"));
                return null;
            }
            // The amount comes from field_value when set, otherwise from field_delta. One of the
            // two must hold a value.
            int amount = modification.field_value.HasValue ? modification.field_value.Value : modification.field_delta.Value;
            ResourceViewFactory factory = null;
            if (string.Equals(modification.field_name, "infinite_until"))
            {
                // The division is integer division before RoundToInt, so results truncate: 200000
                // gives 2, and 7200 gives 2. Exactly 86400 is not over 86400, so it falls to the
                // hour branch and gives 24. Values of 60 or less stay unchanged.
                if (amount > 86400)
                {
                    amount = Mathf.RoundToInt(amount / 86400);
                }
                else if (amount > 3600)
                {
                    amount = Mathf.RoundToInt(amount / 3600);
                }
                else if (amount > 60)
                {
                    amount = Mathf.RoundToInt(amount / 60);
                }
                // If this returns null, the converted amount is still used with a factory from the
                // regular table.
                factory = GetFactory(modification.model_name_id, infiniteResourceViewFactories);
            }
            if (factory == null)
            {
                factory = GetFactory(modification.model_name_id, _resourceViewFactories);
            }
            if (factory == null)
            {
                return null;
            }

            // The view is created under parent, with the amount and optional label color.
            ResourceView view = factory.CreateResourceView(modification.model_name_id, parent, amount, labelColor);
            return view;
        }

        public virtual IEnumerable<AbstractResourceView> BuildPriceView(
            ProductModel product, Transform parent, Color? labelColor = null) =>
            BuildModificationView(product.inGameCurrencyModifications, parent, labelColor);

        public virtual IEnumerable<AbstractResourceView> BuildProductRewardView(
            ProductModel product, Transform parent, Color? labelColor = null) =>
            BuildModificationView(product.modifications, parent, labelColor);

        private Assets.scripts.JewelBay.lobby.ResourceViewFactory GetFactory(
            string key, ResourceViewFactory[] factories)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("key");
            }
            // The search runs from the end, so when two factories share a _resourceName, the later
            // array entry wins. An empty key throws ArgumentException. Null keys were already
            // filtered by the caller.
            for (int i = factories.Length - 1; i >= 0; --i)
            {
                if (factories[i]._resourceName == key)
                {
                    return factories[i];
                }
            }
            // Returning null makes BuildModificationView return null, and the sequence overload
            // drops the entry.
            Debug.LogWarning(string.Format("can not find resource view factory by key {0}", key));
            return null;
        }
    }
}
