/*
 * Sells a product by having the player watch a rewarded ad instead of paying money. The product
 * counts as available only while the ad provider reports a rewarded ad ready. A purchase shows the
 * ad, and the callback turns the ad's result into the base controller's complete, failed or
 * cancelled path. Every purchasing event's arguments are marked as not real currency, and the
 * success arguments also set trackPriceLess.
 */
using UnityEngine;
using UnityUtils.GameEventModule;
namespace BillingModule
{
    [AddComponentMenu("ProductController/AdsProduct", 2)]
    public class AdsProductController : ProductController
    {
        public AdsProductController() : base()
        {

        }

        /// <summary>
        /// Not cached: each access calls UnityAdsProvider.GetInstance() again.
        /// </summary>
        UniversalAnalytics.IAdvertisementProvider advertisementProvider
        {
            get
            {
                return UniversalAnalytics.UnityAdsProvider.GetInstance();
            }
        }

        public override bool IsPurchaseAvailable()
        {
            return advertisementProvider.IsRewardedAdsReady();
        }

        protected override void PurchaseProduct()
        {
            advertisementProvider.ShowRewardedAds(AdsResultCallback);
        }

        /// <summary>
        /// Finished counts as a completed purchase, Skipped as a cancellation and Failed as a
        /// failure. A result not matched here triggers none of the three.
        /// </summary>
        protected void AdsResultCallback(UniversalAnalytics.AdsResult adsResult)
        {
            switch (adsResult)
            {
                case UniversalAnalytics.AdsResult.Failed:
                    OnPurchaseFailed();
                    break;
                case UniversalAnalytics.AdsResult.Finished:
                    OnPurchaseComplete();
                    break;
                case UniversalAnalytics.AdsResult.Skipped:
                    OnPurchaseCancelled();
                    break;
            }
        }

        protected override GameEventsArgs GetCanceledPurchasingEventArgs()
        {
            GameEventsArgs args = base.GetCanceledPurchasingEventArgs();
            args.SetArg("isRealCurency", false);
            return args;
        }

        protected override GameEventsArgs GetFailurePurchasingEventArgs()
        {
            GameEventsArgs args = base.GetFailurePurchasingEventArgs();
            args.SetArg("isRealCurency", false);
            return args;
        }

        protected override GameEventsArgs GetPurchasingRequestEventArgs()
        {
            GameEventsArgs args = base.GetPurchasingRequestEventArgs();
            args.SetArg("isRealCurency", false);
            return args;
        }

        protected override GameEventsArgs GetSuccessPurchasingEventArgs()
        {
            GameEventsArgs args = base.GetSuccessPurchasingEventArgs();
            args.SetArg("isRealCurency", false);
            // Set only on success, alongside the shared isRealCurency flag.
            args.SetArg("trackPriceLess", true);
            return args;
        }
    }

}
