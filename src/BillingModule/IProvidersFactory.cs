/*
 * Creates a billing provider and a verification provider for a given billing platform value.
 */
using BillingModule.BiilingProviders;
using BillingModule.PurchaseVerification;

namespace BillingModule
{
    public interface IProvidersFactory
    {
        IBillingProvider CreateBillingProvider(BillingModulePlatforms platform);

        IBillingVerification CreateBillingVerificationProvider(BillingModulePlatforms platform);
    }
}
