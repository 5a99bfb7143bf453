using UnityEngine;

namespace DeepLinks
{
    /// <summary>
    /// This is a stub for testing purposes. You must provide your own platform specific implementation.
    /// </summary>
    public class StubNativeDeepLinkReceiver : AbstractDeepLinkReceiver
    {
        public StubNativeDeepLinkReceiver() :
            base() { }

        /// <summary>
        /// Every call reports the same fixed link, so each check looks like a new deep link
        /// arriving.
        /// </summary>
        public override void CheckForNewDeepLink()
        {
            OnUrlReceived("cedarlink://stub/stub?stub=stub");
        }
    }
}
