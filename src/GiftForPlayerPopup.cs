/*
 * Shows one of two content panels depending on whether the loaded user profile shows real-money
 * spending, and grants a free consumable reward through the product controller when the popup
 * hides. The Setup coroutine waits for the profile, sets isPayer, picks the panel and only then
 * runs the base Start. On hide, ApplyGift builds the product from isPayer, subscribes to the
 * controller's events and starts the purchase. Completion stores a PlayerPrefs flag, while failure
 * or cancel closes the popup, and both handlers unsubscribe first.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.modules.utils;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.Models.UserProfile;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using BillingModule;
using UnityEngine;
using UnityEngine.Purchasing;

public class GiftForPlayerPopup : BaseNGUIPopup
{
	[SerializeField] private GameObject payerContent;
	[SerializeField] private GameObject nonPayerContent;
	[SerializeField] private BaseProductController   productController;

	/// <summary>
	/// Set by Setup and read by ApplyGift, so a hide before Setup finishes grants the non-payer
	/// reward.
	/// </summary>
	private bool isPayer;

	protected override void Start()
	{
		// base.Start is deferred to the end of Setup instead of running here.
		StartCoroutine(Setup());
	}

	private IEnumerator Setup()
	{
		UserProfileController upc = Singleton<UserProfileController>.Instance;

		// Polls once per frame, so if the profile never initializes, neither panel is chosen and
		// base.Start never runs.
		while(!upc.IsInitialized)
		{
			yield return null;
		}
		
		// A player is treated as paying if spend is above zero or any purchase is a successful
		// real-price one; for example, spend 0 with one such purchase gives true.
		isPayer = upc.UserProfile.AmountMoneySpend > 0;
		for (int i = 0; i < upc.UserProfile.PurchaseModels.Count; i++)
		{
			if (upc.UserProfile.PurchaseModels[i].IsRealPrice &&
			    upc.UserProfile.PurchaseModels[i].PurchaseStatus == PurchaseStatus.Success)
			{
				isPayer = true;
			}
		}
		
		if (isPayer)
		{
			payerContent.SetActive(true);
			nonPayerContent.SetActive(false);
			isPayer = true;
		}
		else
		{
			payerContent.SetActive(false);
			nonPayerContent.SetActive(true);
			isPayer = false;
		}

		base.Start();
	}

	protected override void onHide(Popup.PopupState prevState, bool isSilent)
	{
		ApplyGift();
		base.onHide(prevState, isSilent);
	}

	private void ApplyGift()
	{
		ProductModel pm = new ProductModel(-1, "reward_gift2204");
		pm.description = "Gift product product";
		pm.title = "reward_gift2204";
		pm.RealPrice = false;
		pm.PurchaseType = ProductType.Consumable;
		if (isPayer)
		{
			// Lives become infinite until now plus 86400 seconds (1*24*60*60, one day), and payers
			// also get 3 each of three other resources.
			pm.modifications = new List<UDModification>
			{
				UDModification.createUDModification (typeof(ResourceModel), "life", "infinite_until", TimeUtils.GetUnixTimeStamp () + 1 * 24*60*60),
				UDModification.createUDModification (typeof (ResourceModel), "horn", "count", null, 3),
				UDModification.createUDModification (typeof (ResourceModel), "amuletMoves", "count", null, 3),
				UDModification.createUDModification (typeof (ResourceModel), "amuletBomb", "count", null, 3),
			};
		}
		else
		{
			pm.modifications = new List<UDModification>
			{
				UDModification.createUDModification (typeof(ResourceModel), "life", "infinite_until", TimeUtils.GetUnixTimeStamp () + 1 * 24*60*60),
			};
		}
		
		pm.inGameCurrencyModifications = new List<UDModification>{};
		ProductPriceModel price = new ProductPriceModel(-1, "RewardLegacyPriceModel");
		price.product = pm;
		// The price model links back to the product both by reference and by its id, -1.
		price.product_id = pm.Id;
		price.currency = string.Empty;
		price.price = string.Empty;
		pm.Price = price;

		productController.PurchasingCompleted += OnPurchaseComplete;
		productController.PurchasingFailed += OnPurchaseFailed;
		// Cancel and failure share one handler, so both close the popup.
		productController.PurchasingCanceled += OnPurchaseFailed;
		productController.Product = pm;
		productController.TryPurchseProduct();
	}

	private void OnPurchaseFailed(BaseProductController obj)
	{
		UnsubscribeFromController();
		base.onCloseButton();
	}

	private void UnsubscribeFromController()
	{
		productController.PurchasingCompleted -= OnPurchaseComplete;
		productController.PurchasingFailed -= OnPurchaseFailed;
		productController.PurchasingCanceled -= OnPurchaseFailed;
	}

	private void OnPurchaseComplete(BaseProductController obj)
	{
		UnsubscribeFromController();
		// Written only after a completed grant.
		PlayerPrefs.SetInt("Gift2204Given", 1);
	}
}
