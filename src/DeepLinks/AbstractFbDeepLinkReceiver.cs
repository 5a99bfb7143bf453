/*
 * Shared base for Facebook deep-link receivers: CheckForNewDeepLink waits for the proxy to finish
 * SDK initialization and then calls the subclass's DoFacebookCheckForNewDeepLink, whose SDK
 * callback is OnAppLinkResultReceived. That handler turns the app-link result into one URL and
 * passes it to OnUrlReceived.
 */
using UnityEngine;
using Facebook.Unity;
using SocialClientModule;

namespace DeepLinks
{
  public abstract class AbstractFbDeepLinkReceiver : AbstractDeepLinkReceiver
  {
    private FacebookProxy fbProxy;

    private bool isSubscribedToFbInit;

    public AbstractFbDeepLinkReceiver(FacebookProxy fbProxy)
    {
      this.fbProxy = fbProxy;
    }

    public override void CheckForNewDeepLink()
    {
      if (fbProxy == null)
      {
        return;
      }
      if(!fbProxy.IsInitialized)
      {
        // The flag stops repeated checks made before initialization from adding the handler more
        // than once.
        if(!isSubscribedToFbInit)
        {
          fbProxy.FBInitialized += OnFacebookInitialized;
          isSubscribedToFbInit = true;
        }
        return;
      }
      DoFacebookCheckForNewDeepLink();
    }

    private void OnFacebookInitialized()
    {
      if(fbProxy == null)
      {
        return;
      }
      // Unsubscribing makes this a one-shot handler and clears the flag, so a later uninitialized
      // check can subscribe again.
      fbProxy.FBInitialized -= OnFacebookInitialized;
      isSubscribedToFbInit = false;
      DoFacebookCheckForNewDeepLink();
    }

    protected void OnAppLinkResultReceived(IAppLinkResult result)
    {
      DebugConsole.Log("FBAppLink received: " + result.RawResult, LogType.Log, false);
      DebugConsole.Log("FBAppLink url: " + result.Url, LogType.Log, false);
      DebugConsole.Log("FBAppLink targetUrl: " + result.TargetUrl, LogType.Log, false);
      // Url wins, and TargetUrl is used only when Url is null or empty.
      OnUrlReceived(string.IsNullOrEmpty(result.Url) ? result.TargetUrl : result.Url);
    }

    protected abstract void DoFacebookCheckForNewDeepLink();
  }
}
