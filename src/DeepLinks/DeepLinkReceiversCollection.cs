/*
 * Builds a fixed set of deep-link receivers from components looked up at construction, forwards
 * their reports as one CurrentDeepLinksUpdated event, and re-polls every receiver whenever the app
 * resumes from pause. Receivers are checked in array order: ProxyNativeDeepLinkReceiver, the two
 * Facebook receivers, then the Adjust one.
 */
using Assets.Modules.utils.singletone;
using com.adjust.sdk;
using SocialClientModule;
using System;

namespace DeepLinks
{
	public class DeepLinkReceiversCollection
    {
		public readonly AbstractDeepLinkReceiver[] deepLinkReceivers;

        public event Action CurrentDeepLinksUpdated;

        public DeepLinkReceiversCollection()
        {
			AppStateListener stateListener = ComponentProvider.GetProviderComponent(typeof(AppStateListener)) as AppStateListener;
            stateListener.onApplicationPauseEvent += OnApplicationPaused;

			FacebookProxy facebookProxy = ComponentProvider.GetProviderComponent(typeof(FacebookProxy)) as FacebookProxy;
			Adjust adjustComponent = SceneComponentProvider.GetComponent(typeof(Adjust)) as Adjust;

			deepLinkReceivers = new AbstractDeepLinkReceiver[] {
                new ProxyNativeDeepLinkReceiver(),
                new FbDeepLinkReceiver(facebookProxy),
                new FbDeferredDeepLinkReceiver(facebookProxy),
                new AdjustDeferredDeepLinkReceiver(adjustComponent)
            };

            // Subscribed once per receiver; the same handler serves all of them.
            for(int i = 0; i < deepLinkReceivers.Length; i++)
            {
                deepLinkReceivers[i].DeepLinkChecked += OnNewDeepLinkReceived;
            }
		}

		public void CheckForNewDeepLinks()
        {
            for(int i = 0; i < deepLinkReceivers.Length; i++)
            {
                deepLinkReceivers[i].CheckForNewDeepLink();
            }
        }

        private void OnNewDeepLinkReceived(AbstractDeepLinkReceiver receiver)
        {
            // A receiver's stored link persists between checks, so once set it raises the
            // collection event on every later check of that receiver.
            if(string.IsNullOrEmpty(receiver.lastReceivedDeepLink))
            {
                return;
            }

            if(CurrentDeepLinksUpdated != null)
            {
                CurrentDeepLinksUpdated();
            }
        }

        private void OnApplicationPaused(bool isPaused)
        {
            // Only resuming (isPaused false) triggers a check; links opened while backgrounded are
            // picked up then.
            if(isPaused)
            {
                return;
            }

            CheckForNewDeepLinks();
        }
    }
}
