using UnityEngine;

namespace Sales
{
    /// <summary>
    /// Offer controller. Show it when need.
    /// </summary>
    public interface IOfferController
    {
        /// <summary>
        /// Is controller initialized done?
        /// </summary>
        bool IsInited { get; }

        /// <summary>
        /// Register in offer manager.
        /// </summary>
        void RegisterOfferController();

        /// <summary>
        /// Unregister in offer manager.
        /// </summary>
        void UnregisterOfferController();

        /// <summary>
        /// Init for work some data, components.
        /// </summary>
        void InitOfferController();

        /// <summary>
        /// Deinint something.
        /// </summary>
        void DeinitOfferController();
    }
}
