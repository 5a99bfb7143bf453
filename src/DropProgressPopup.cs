/*
 * Confirmation popup for resetting progress. Init stores an accept callback and shows only the
 * reward object that matches the product id. Accepting needs a verified internet connection.
 * Without one, the no-internet popup opens and this popup stays open. With one, the callback runs
 * and then the popup closes.
 */
using Assets.Modules.PopupManager;
using Assets.scripts.JewelBay.Components;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class DropProgressPopup : BaseNGUIPopup
{
	[SerializeField]
	private GameObject[] rewards;

	private System.Action OnAccepted;

	private string product;

	/// <summary>
	/// Parallel to rewards by index. It must have at least as many entries as rewards.
	/// </summary>
	[SerializeField] string[] products = new []{"kit_pack_2", "kit_pack_4", "kit_pack_5", "kit_pack_6"};

	private string noInternetPopupResource = "SyncPopups/NoInternetPopup/pc_NoInternetPopup";

	public void AcceptButtonClick ()
	{

		if(InternetReachabilityVerifier.Instance.status != InternetReachabilityVerifier.Status.NetVerified)
		{
			PopupManager.Instance.OpenPopup(noInternetPopupResource);
			return;
		}

		// Runs before the popup closes, so the callback sees the popup still open.
		if (OnAccepted != null)
			OnAccepted();
		base.onCloseButton ();
	}
	
	public void Init (System.Action OnAccepted, string product)
	{
		this.OnAccepted = OnAccepted;
		this.product = product;

		// For product "kit_pack_4", only rewards[1] is activated.
		for (int i = 0; i < rewards.Length; i++)
			rewards[i].SetActive(products[i] == product);
	}
}
