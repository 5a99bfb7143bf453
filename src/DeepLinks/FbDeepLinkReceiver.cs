/*
 * Checks for a direct Facebook app link with FB.GetAppLink once the base class has confirmed that
 * the SDK is initialized.
 */
using UnityEngine;
using SocialClientModule;
using Facebook.Unity;

namespace DeepLinks
{
  public class FbDeepLinkReceiver : AbstractFbDeepLinkReceiver
  {
    public FbDeepLinkReceiver(FacebookProxy fbProxy) : base(fbProxy)
    {
    }

    protected override void DoFacebookCheckForNewDeepLink()
    {
      FB.GetAppLink(OnAppLinkResultReceived);
    }
  }
}
