/*
 * Closes this offer popup once its real-currency product is bought, and stores 1 under offerPref
 * to record the purchase.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using BillingModule;
using UnityEngine;

public class OfferFirstPurchase : BaseNGUIPopup
{
	[SerializeField]
	private BillingModule.RealCurrencyProductController purchaseProductController;
	[SerializeField]
	private string offerPref;

	/// <summary>
	/// Resolved from the component provider on every access.
	/// </summary>
	UserDataBinder userDataBinder 
	{
		get
		{
			return ComponentProvider.GetProviderComponent(typeof(UserDataBinder)) as UserDataBinder;
		}
	}
	
	private void Start()
	{
		// Without a product controller nothing subscribes, so PurchaseComplete never runs.
		if (purchaseProductController == null)
			return;
		purchaseProductController.PurchasingCompleted += PurchaseComplete;
	}

	void PurchaseComplete (BaseProductController productController)
	{
		userDataBinder.SetInt(offerPref, 1);
		onCloseButton ();
	}
}
