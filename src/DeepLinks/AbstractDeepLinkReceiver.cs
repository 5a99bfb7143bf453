/*
 * Base for deep-link sources: subclasses poll in CheckForNewDeepLink and report through
 * OnUrlReceived, which records the link and raises DeepLinkChecked so listeners can read
 * lastReceivedDeepLink.
 */
using System;
using UnityEngine;

namespace DeepLinks
{
    public abstract class AbstractDeepLinkReceiver
    {
		public string lastReceivedDeepLink;

		public readonly string receiverName;

		public event Action<AbstractDeepLinkReceiver> DeepLinkChecked;

        public AbstractDeepLinkReceiver()
        {
            receiverName = GetType().Name;
        }

        public abstract void CheckForNewDeepLink();

		protected void OnUrlReceived(string url)
		{
			OnNewDeepLinkReceived(url);
		}

		protected void OnNewDeepLinkReceived(string newDeepLink)
		{
            DebugConsole.Log($"DeepLink received: {newDeepLink}", LogType.Log);

			// An empty or repeated link keeps the stored value, but DeepLinkChecked below still
			// fires on every report.
			if (!string.IsNullOrEmpty(newDeepLink) && lastReceivedDeepLink != newDeepLink)
			{
				lastReceivedDeepLink = newDeepLink;
			}

			if(DeepLinkChecked != null)
			{
				DeepLinkChecked(this);
			}
		}
    }
}
