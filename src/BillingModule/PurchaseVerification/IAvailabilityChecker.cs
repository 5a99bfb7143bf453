using System;

namespace BillingModule.PurchaseVerification
{
    /// <summary>
    /// Checks whether a remote service is reachable and raises an event for the result.
    /// </summary>
    public interface IAvailabilityChecker
    {
        /// <summary>
        /// Called after ServiceUnavailable occures.
        /// </summary>
        event Action ServiceUnavailable;

        /// <summary>
        /// Called after ServiceAvailable occures.
        /// </summary>
        event Action ServiceAvailable;

        /// <summary>
        /// Method starting verification of transaction.
        /// </summary>
        void CheckAvailability();

        /// <summary>
        /// Method when Event  ServiceAvailable occures.
        /// </summary>
        void OnServiceAvailable();

        /// <summary>
        /// Method when Event  ServiceUnavailable occures.
        /// </summary>
        void OnServiceUnavailable();
    }
}
