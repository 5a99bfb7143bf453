using System;

namespace BillingModule.PurchaseVerification
{
    /// <summary>
    /// Checks purchases with a server; needs the service to be available first.
    /// </summary>
    public interface IBillingVerification:IAvailabilityChecker
    {
        /// <summary>
        /// Called after verification complete.
        /// </summary>
        /// <param name="purchasaData">Information about purchesed product.</param>
        /// <param name="productType">Type of Product.</param>
        event Action<IPurchasableProduct, Type> VerificationApproved;

        /// <summary>
        /// Called after verification failed.
        /// </summary>
        /// <param name="purchasaData">Information about purchesed product.</param>
        /// <param name="productType">Type of Product.</param>
        event Action<IPurchasableProduct, Type> VerificationFailed;
        
        /// <summary>
        /// Method starting verification of transaction.
        /// </summary>
        void StartVerification(IPurchaseData data);

        /// <summary>
        /// Method when Event  VerificationApproved occures.
        /// </summary>
        /// <param name="purchasaData">Information about purchesed product.</param>
        void OnVerificationApproved(IPurchasableProduct purchasaData, Type type);

        /// <summary>
        /// Method when Event  VerificationFailed occures.
        /// </summary>
        /// <param name="purchasaData">Information about purchesed product.</param>
        void OnVerificationFailed(IPurchasableProduct purchasaData, Type type);
    }
}
