using UnityEngine;

namespace Sales
{
    /// <summary>
    /// Popup with offer. For show it.
    /// </summary>
	public interface IOfferPopup
	{
        /// <summary>
        /// Setup with offer model
        /// </summary>
        void Setup(OfferModel offerModel);
	}
}
