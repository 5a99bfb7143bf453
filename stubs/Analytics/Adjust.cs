// Stand-in for the Adjust SDK's component (com.adjust.sdk.Adjust) as the game's deep-link receiver uses it:
// the deferred deep link the SDK received, kept under its lock, and the event raised when one arrives. With
// no network no attribution comes, so a link arrives only through ReceiveDeferredDeepLink.
using System;
using UnityEngine;

namespace com.adjust.sdk
{
	public class Adjust : MonoBehaviour
	{
		public readonly object deferredDeepLinkLock = new object();

		public string deferredDeepLink;

		public event Action<string> DeferredDeepLinkReceived;

		// Where the SDK's deferred deep link callback lands.
		public void ReceiveDeferredDeepLink(string url)
		{
			Action<string> received;
			lock (deferredDeepLinkLock)
			{
				deferredDeepLink = url;
				received = DeferredDeepLinkReceived;
			}
			Debug.Log("Adjust stand-in: deferred deep link " + url);
			if (received != null) received(url);
		}
	}
}
