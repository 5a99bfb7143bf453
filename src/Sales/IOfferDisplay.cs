namespace Sales
{
    /// <summary>
    /// Offer controller. Show it when need.
    /// </summary>
    public interface IOfferDisplay
    {
        /// <summary>
        /// Need display offer with this model.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Offer info. Can be null.
        /// </summary>
        OfferModel Offer { get; }

        /// <summary>
        /// Register in offer manager.
        /// </summary>
        void RegisterDisplay();

        /// <summary>
        /// Unregister in offer manager.
        /// </summary>
        void UnregisterDisplay();

        /// <summary>
        /// Return offer, that has been bought.
        /// </summary>
        BoughtOfferInfo GetBoughtInfo();

        /// <summary>
        /// After use offer. Close display.
        /// </summary>
        void CloseDisplay();
    }
}
