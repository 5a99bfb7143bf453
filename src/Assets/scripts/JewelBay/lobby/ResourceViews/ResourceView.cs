using BillingModule;
using UnityEngine;

namespace Assets.scripts.JewelBay.lobby
{
    /// <summary>
    /// Shows an amount of one resource, such as the gold or the lives a product gives.
    /// </summary>
    public abstract class ResourceView : AbstractResourceView
    {
        public abstract int ResourceCount { get; set; }

        public abstract void SetLabelColor(Color color);
    }
}
