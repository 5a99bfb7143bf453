/*
 * Shows an offer picture split into fragments and merges them once all are shown. Init initialises
 * each fragment and subscribes to its events. Each time a fragment reports that it appeared, all
 * fragments are checked, and only when every one has appeared are they all told to merge. When the
 * last fragment reports that it merged, ImageMerged is raised with this image.
 */
using System;
using UnityEngine;

namespace Sales
{
	public class SpecialOfferImage : MonoBehaviour
	{
		public event Action<SpecialOfferImage> ImageMerged;
		
		public SpecialOfferImageFragment[] imageFragments;
		
		/// <summary>
		/// Инициализировать
		/// </summary>
		public void Init()
		{
			for (int i = 0; i < imageFragments.Length; i++)
			{
				imageFragments[i].Init();
				
				imageFragments[i].FragmentAppeared += OnImageFragmentAppeared;
				imageFragments[i].FragmentMerged += OnImageFragmentMerged;
			}

			// Covers fragments already shown at Init, which set IsFragmentAppeared without raising
			// FragmentAppeared.
			TryMergeFragments();
		}

		private void OnImageFragmentAppeared(SpecialOfferImageFragment imageFragment)
		{
			TryMergeFragments();
		}

		/// <summary>
		/// Попытаться объединить куски
		/// </summary>
		private void TryMergeFragments()
		{
			for (int i = 0; i < imageFragments.Length; i++)
			{
				if (imageFragments[i].IsFragmentAppeared == false)
				{
					return;
				}
			}

			for (int i = 0; i < imageFragments.Length; i++)
			{
				imageFragments[i].MergeFragment();
			}
		}

		private void OnImageFragmentMerged(SpecialOfferImageFragment imageFragment)
		{
			for (int i = 0; i < imageFragments.Length; i++)
			{
				if (imageFragments[i].IsFragmentMerged == false)
				{
					return;
				}
			}

			ImageMerged?.Invoke(this);
		}

		private void OnDestroy()
		{
			for (int i = 0; i < imageFragments.Length; i++)
			{
				if (imageFragments[i] != null)
				{
					imageFragments[i].FragmentAppeared -= OnImageFragmentAppeared;
					imageFragments[i].FragmentMerged -= OnImageFragmentMerged;
				}
			}
		}
	}
}
