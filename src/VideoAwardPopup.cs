/*
 * Init looks up the named product in the model manager, falling back to NewAwardPopup's legacy
 * product. It shows the first modification's delta on the Coins label and requests the purchase
 * through IsoSaveManager. Only when that succeeds does it send the ads_award_revent game event,
 * carrying the product name and the active popup's open time. A missing product or a failed
 * request logs an error and stops.
 */
using Assets.Modules.PopupManager;
using GEM;
using UnityEngine;
using UnityUtils.GameEventModule;

public class VideoAwardPopup : BaseNGUIPopup
{
	[SerializeField] private GameObject GetCoinsButtonFirst;
	[SerializeField] private GameObject GetCoinsButtonNonFirst;
	[SerializeField]
	private UILabel Coins;

	public void Init(string productName)
	{
		AbstractGEManager manager = ((AbstractGEManager)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)));
		CommonGEModelManager egm = (CommonGEModelManager)manager.getModelManager();
		
		ProductModel product = null;
		
		product = egm.getModelByName(typeof(ProductModel), productName) as ProductModel;

		if (product == null)
		{
			product = NewAwardPopup.TryCreateLegacyProduct(productName);
		}

		if (product == null)
		{		
			DebugConsole.Log("Couldnt find product for :: " + productName, LogType.Error, false);
			return;
		}

		// Expects at least one modification; the label is set before the purchase request, so it
		// shows even if that request fails.
		Coins.text = product.modifications[0].field_delta.ToString();
			
		if (!IsoSaveManager.Instance.RequestPurchase(product, 0))
		{
			DebugConsole.Log("Failed to RequestPurchase of reward: " + product.Name + " | save manager balance: " + IsoSaveManager.Instance.CurrentBalance, LogType.Error, true);
			return; 
		}

		GameEventManager gem = (GameEventManager)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(GameEventManager));
		
		GameEventsArgs rea = new GameEventsArgs(null);
		
		// The argument's key is the productName passed in, with product.name as its value.
		rea.SetArg(productName, product.name);
		
		rea.SetArg("popupOpenID", Assets.Modules.utils.singletone.Singleton<PopupManager>.Instance.ActivePopupOpenTime);
		
		string eventID = gem.RegisterGameEvent("ads_award_revent");
		
		gem.Notify(eventID, rea, false);

	}
}
