namespace BillingModule
{
    /// <summary>
    /// Why a purchase failed. Unknown is the default, used when the store gives no usable reason.
    /// </summary>
    public enum BillingFailReasons
    {
        Unknown,
        VerificationFailed
    }
}
