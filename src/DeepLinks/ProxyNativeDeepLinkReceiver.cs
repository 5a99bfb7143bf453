/*
 * Wraps an Android native receiver: checks are forwarded to it, and when it raises DeepLinkChecked
 * its lastReceivedDeepLink is reported again through this receiver's OnNewDeepLinkReceived.
 */
using UnityEngine;

namespace DeepLinks
{
  public class ProxyNativeDeepLinkReceiver : AbstractDeepLinkReceiver
  {
    private AbstractDeepLinkReceiver currentReceiver;

    public ProxyNativeDeepLinkReceiver()
    {
      currentReceiver = new AndroidNativeDeepLinkReceiver();
      currentReceiver.DeepLinkChecked += OnCurrentReceiverChecked;
    }

    public override void CheckForNewDeepLink()
    {
      currentReceiver.CheckForNewDeepLink();
    }

    private void OnCurrentReceiverChecked(AbstractDeepLinkReceiver receiver)
    {
      OnNewDeepLinkReceived(receiver.lastReceivedDeepLink);
    }
  }
}
