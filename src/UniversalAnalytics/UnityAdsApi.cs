/*
 * Ad outcome enum, with Finished as 0, Failed as 1 and Skipped as 2. It sits beside an ad provider
 * contract whose IsAdsReady location defaults to null.
 */
using System;

namespace UniversalAnalytics
{
  public enum AdsResult
  {
    Finished = 0,
    Failed,
    Skipped
  }

  public interface IAdvertisementProvider
  {
    void ShowAds(string location);
    void ShowRewardedAds(Action<AdsResult> callback);
    void ShowVideoAds();
    void ShowMoreApps();
    bool IsRewardedAdsReady();
    bool IsAdsReady(string location = null);
    bool IsShowing { get; }
  }
}
