/*
 * Fetches a deferred Facebook app link through FB.Mobile.FetchDeferredAppLinkData, after the base
 * class has waited for SDK initialization.
 */
using UnityEngine;
using SocialClientModule;
using Facebook.Unity;

namespace DeepLinks
{
  public class FbDeferredDeepLinkReceiver : AbstractFbDeepLinkReceiver
  {
    public FbDeferredDeepLinkReceiver(FacebookProxy fbProxy) : base(fbProxy)
    {
    }

    protected override void DoFacebookCheckForNewDeepLink()
    {
      FB.Mobile.FetchDeferredAppLinkData(OnAppLinkResultReceived);
    }
  }
}
