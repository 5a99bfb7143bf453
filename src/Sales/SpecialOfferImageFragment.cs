/*
 * One piece of the offer picture, tied to a product view. Init subscribes to that view's purchase
 * event and starts the piece visible and appeared only if the product is already bought. A later
 * purchase activates it and plays appearTween, which raises FragmentAppeared when it ends.
 * MergeFragment plays mergeTween and raises FragmentMerged when that ends.
 */
using System;
using UnityEngine;

namespace Sales
{
	public class SpecialOfferImageFragment : MonoBehaviour
	{
		public event Action<SpecialOfferImageFragment> FragmentAppeared;
		public event Action<SpecialOfferImageFragment> FragmentMerged;

		public SpecialOfferProductView productView;

		/// <summary>
		/// Анимация появления
		/// </summary>
		public UITweener appearTween;

		/// <summary>
		/// Анимация объединения
		/// </summary>
		public UITweener mergeTween;

		/// <summary>
		/// Фрагмент появился?
		/// </summary>
		public bool IsFragmentAppeared { get; private set; }

		/// <summary>
		/// Фрагмент объединился?
		/// </summary>
		public bool IsFragmentMerged { get; private set; }
		
		/// <summary>
		/// Инициализировать
		/// </summary>
		public void Init()
		{
			productView.ProductBought += OnProductBought;
			
			// Reads state that SpecialOfferProductView.Init sets, so that view must be initialised
			// before this.
			IsFragmentAppeared = productView.IsProductBought;
			gameObject.SetActive(IsFragmentAppeared);
		}

		/// <summary>
		/// Объединить фрагмент
		/// </summary>
		public void MergeFragment()
		{
			// Without a merge tween, the fragment counts as merged at once.
			if (mergeTween == null)
			{
				OnMergeTweenFinished();
				return;
			}
			
			// Added with oneShot set, so the callback is dropped after it fires once.
			EventDelegate.Add(mergeTween.onFinished, OnMergeTweenFinished, true);
			mergeTween.PlayForward();
		}

		private void OnProductBought(SpecialOfferProductView productView)
		{
			ShowFragment();
		}
		
		private void ShowFragment()
		{
			gameObject.SetActive(true);
			
			EventDelegate.Add(appearTween.onFinished, OnAppearTweenFinished, true);
			appearTween.PlayForward();
		}

		private void OnAppearTweenFinished()
		{
			IsFragmentAppeared = true;
			FragmentAppeared?.Invoke(this);
		}

		private void OnMergeTweenFinished()
		{
			IsFragmentMerged = true;
			FragmentMerged?.Invoke(this);
		}

		private void OnDestroy()
		{
			if (productView != null)
			{
				productView.ProductBought -= OnProductBought;
			}
		}
	}
}
