namespace BillingModule
{
    /// <summary>
    /// Platform of Billing Module
    /// </summary>
    public enum BillingModulePlatforms : byte
    {
        /// <summary>
        /// Test platform.
        /// </summary>
        Test = 10,
        /// <summary>
        /// Unity Platform
        /// </summary>
        Unity = 15,
    }
}
