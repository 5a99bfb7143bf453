/*
 * Receives the deferred deep link held by an Adjust tracker, either at once if it is already
 * stored or later through the tracker's DeferredDeepLinkReceived event.
 */
using com.adjust.sdk;

namespace DeepLinks
{
  public class AdjustDeferredDeepLinkReceiver : AbstractDeepLinkReceiver
  {
    private Adjust adjustTracker;

    public AdjustDeferredDeepLinkReceiver(Adjust adjustTracker)
    {
      if(adjustTracker == null)
      {
        throw new System.ArgumentNullException("adjustTracker is null");
      }

      this.adjustTracker = adjustTracker;

      // The check and the subscription both happen under the tracker's lock, so a link set by code
      // that takes the same lock cannot arrive between them.
      lock(adjustTracker.deferredDeepLinkLock)
      {
        if(string.IsNullOrEmpty(adjustTracker.deferredDeepLink))
        {
          adjustTracker.DeferredDeepLinkReceived += OnDeferredDeepLinkReceived;
        }
        else
        {
          OnUrlReceived(adjustTracker.deferredDeepLink);
        }
      }
    }

    public override void CheckForNewDeepLink()
    {
      // Each later check reports lastReceivedDeepLink again; nothing here clears it.
      if(string.IsNullOrEmpty(lastReceivedDeepLink))
      {
        return;
      }

      OnNewDeepLinkReceived(lastReceivedDeepLink);
    }

    private void OnDeferredDeepLinkReceived(string url)
    {
      OnUrlReceived(url);
    }
  }
}
