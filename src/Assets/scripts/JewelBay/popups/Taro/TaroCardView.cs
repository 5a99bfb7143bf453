/*
 * A purchasable card that starts face up and flips once either of its two product controllers
 * reports a completed purchase. SetPayment picks which controller is shown and whose Product the
 * reward view is built from; Start defaults to the free one and subscribes to both. On purchase
 * the card shows its back side, builds the reward view into _rewardContainer, sets IsOpen and
 * raises OpenAction. OnDestroy clears OpenAction along with both subscriptions.
 */
using BillingModule;
using Assets.modules.BillingModule_git.ProductControllers.ResourceFactories;
using System;
using UnityEngine;

namespace Assets.scripts.JewelBay.popups.Taro
{
	public class TaroCardView : MonoBehaviour
	{
		[SerializeField]
		private BaseProductController _free;
		[SerializeField]
		private BaseProductController _pay;
		[SerializeField]
		public GameObject _frontSide;
		[SerializeField]
		public GameObject _backSide;
		[SerializeField]
		public GameObject _rewardContainer;
		[SerializeField]
		private ResourceViewFactoryMap _resourceViewFactoryMap;

		public event Action<TaroCardView> OpenAction;

		public bool IsOpen{get;set;}

		private BaseProductController _activeProductController;
		private bool _freePayment = true;


		public void SetPayment(bool isFree)
		{
			_freePayment = isFree;
			ActivateCard();
			_activeProductController = isFree ? _free : _pay;
		}

		public void ActivateCard()
		{
			_free.gameObject.SetActive(_freePayment);
			_pay.gameObject.SetActive(!_freePayment);
		}

		public void SetUp(string freeProductName, string payProductName)
		{
			_free.UpdateProduct(freeProductName);
			_pay.UpdateProduct(payProductName);
		}

		private void Start()
		{
			UpdateCardSideView(true);
			_activeProductController = _free;
			_free.PurchasingCompleted += OnPurchaseComplete;
			_pay.PurchasingCompleted += OnPurchaseComplete;
		}

		private void OnDestroy()
		{
			_free.PurchasingCompleted -= OnPurchaseComplete;
			_pay.PurchasingCompleted -= OnPurchaseComplete;
			OpenAction = null;
		}
		
		/// <summary>
		/// The controller argument is not used. The reward comes from _activeProductController, so
		/// SetPayment must already have set it to the controller that made the purchase.
		/// </summary>
		private void OnPurchaseComplete(BaseProductController productController)
		{
			UpdateCardSideView(false);
			CreateRewardView();
			IsOpen = true;
			if (OpenAction != null)
			{
				OpenAction(this);
			}
			
		}

		private void UpdateCardSideView(bool front)
		{
			_frontSide.SetActive(front);
			_backSide.SetActive(!front);
		}

		private void CreateRewardView()
		{
			if (_resourceViewFactoryMap == null) 
			{
				return;
			}

			var product = _activeProductController.Product;

			_resourceViewFactoryMap.BuildProductRewardView (product, _rewardContainer.transform);

		}
	}
}
