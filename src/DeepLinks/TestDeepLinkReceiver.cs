/*
 * Deep-link receiver that passes the constructor's URL to OnUrlReceived on every
 * CheckForNewDeepLink call, unchanged each time.
 */
using UnityEngine;

namespace DeepLinks
{
    public class TestDeepLinkReceiver : AbstractDeepLinkReceiver
    {
        string testDeepLink;

        public TestDeepLinkReceiver(string testDeepLink) :
            base()
        {
            this.testDeepLink = testDeepLink;
        }

        public override void CheckForNewDeepLink()
        {
            OnUrlReceived(testDeepLink);
        }
    }
}
