/*
 * Lays out a shuffled set of cards, giving the card at each shuffled position the free and paid
 * product names at that index, and listens for any card opening. Once one opens, every card still
 * closed switches to paid opening, the gather button appears and the description panel hides. The
 * gather button posts to the user's page when logged in and then raises CloseRequested.
 */
using BillingModule;
using Assets.modules.BillingModule_git.ProductControllers.ResourceFactories;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using SocialClientModule;
using System;
using UnityEngine;

namespace Assets.scripts.JewelBay.popups.Taro
{
	public class TaroCards : MonoBehaviour
	{
		[SerializeField]
		private List<TaroCardView> _taroCardViews;
		[SerializeField]
		private List<string> _freeOpenProducts;
		[SerializeField]
		private List<string> _paymentProducts;
		[SerializeField]
		private GameObject _gatherPrizeButton;
		[SerializeField]
		private GameObject _descrPanel;

		public event Action CloseRequested;

		private void Start()
		{
			_taroCardViews = CDRandom.ShaffleArray(_taroCardViews);
			// Both product lists must have at least as many entries as there are cards, or the
			// indexing below throws.
			for (var i = 0; i < _taroCardViews.Count; i++)
			{
				_taroCardViews[i].SetUp(_freeOpenProducts[i],_paymentProducts[i]);
				_taroCardViews[i].OpenAction += CardOpen;
			}
		}

		private void CardOpen(TaroCardView taroCardView)
		{
			for (var i = 0; i < _taroCardViews.Count; i++)
			{
				if(!_taroCardViews[i].IsOpen)
					_taroCardViews[i].SetPayment(false);
			}
			_gatherPrizeButton.SetActive(true);
			_descrPanel.SetActive(false);
		}

		public void OnGatherButton()
		{
			//отправка постов на фейсбук
			var snSevice = (ISocialNetworkService)ComponentProvider.GetProviderComponent (typeof(ISocialNetworkService));
			if(snSevice.IsLogIn)
					snSevice.PostToUserPage(new TaroUserPost(snSevice.SocialNetworkTag) );

			if (CloseRequested != null)
			{
				CloseRequested();
			}
		}
	}
}
