using System;
using UniversalAnalytics;
using UnityEngine;

namespace Ads
{
	/// <summary>
	/// The rewarded video offered in the quest log, shown through the Unity Ads provider. Videos
	/// watched one after another form a sequence: the first of a sequence earns a reward of its
	/// own, and a sequence ends when no video is available any more.
	/// </summary>
	public class AdvertisementProvider : MonoBehaviour
	{
		/// <summary>
		/// Videos watched to the end in the current sequence.
		/// </summary>
		private int showsInSequence;

		private IAdvertisementProvider Provider
		{
			get { return UnityAdsProvider.GetInstance(); }
		}

		public bool IsVideoAvailable()
		{
			bool available = Provider != null && Provider.IsRewardedAdsReady();
			if (!available)
			{
				showsInSequence = 0;
			}
			return available;
		}

		/// <summary>
		/// videoClosed gets whether the video was watched to the end.
		/// </summary>
		public void Show(Action<bool> videoClosed)
		{
			if (Provider == null)
			{
				videoClosed(false);
				return;
			}
			Provider.ShowRewardedAds(result =>
			{
				bool finished = result == AdsResult.Finished;
				if (finished)
				{
					showsInSequence++;
				}
				videoClosed(finished);
			});
		}

		public bool LastShowIsFirstInSequence()
		{
			return showsInSequence == 1;
		}
	}
}
