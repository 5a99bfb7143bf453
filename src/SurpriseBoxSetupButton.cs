/*
 * Opens the surprise box popup for a block and feeds it the block model's views and probabilities.
 * When the popup's result is accepted, it writes that result back into the same model. The model
 * comes from a MonoBehavioursModelProvider on this object, cast to SupriseBlockModel.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Utils.MVVMUtils;
using Assets.scripts.inGame;
using UnityEngine;

public class SurpriseBoxSetupButton : MonoBehaviour
{
	public SupriseBoxSetupPopup.SurpriseBoxResult result;
	/// <summary>
	/// The resource name that the popup manager loads the popup from.
	/// </summary>
	string popupResource = "SurpriseSetupPopup";

	public void Click()
	{
		Singleton<Assets.Modules.PopupManager.PopupManager>.Instance.OpenPopup(
			popupResource, OnPopupOpened,
			OnPopupClosed);
	}

	private void OnPopupOpened(Popup popup)
	{
		(popup as SupriseBoxSetupPopup).OnAccept += OnAccepted;

		MonoBehavioursModelProvider modelProvider =
			this.GetComponent<MonoBehavioursModelProvider>();
		SupriseBlockModel model = modelProvider._baseModel as SupriseBlockModel;
		List<string> views = model.views;
		List<float> viewProbs = model.viewProbs;
		List<float> countProbs = model.countProbs;

		(popup as SupriseBoxSetupPopup).InitProbs(views, viewProbs, countProbs);
	}

	void OnAccepted(SupriseBoxSetupPopup.SurpriseBoxResult result)
	{
		this.result = result;
		List<string> views = new List<string>();
		List<float> viewProbs = new List<float>();
		List<float> countProbs = new List<float>();

		// Both lists are filled in one pass, so views and viewProbs stay paired by index.
		foreach (KeyValuePair<string, float> record in result.viewProbs)
		{
			views.Add(record.Key);
			viewProbs.Add((record.Value));
		}

		foreach (KeyValuePair<int, float> record in result.countProbs)
		{
			// Count probabilities are stored without their keys, so a list position stands for a
			// count in the dictionary's enumeration order.
			countProbs.Add(record.Value);
		}

		MonoBehavioursModelProvider modelProvider =
			this.GetComponent<MonoBehavioursModelProvider>();
		SupriseBlockModel model = modelProvider._baseModel as SupriseBlockModel;
		model.views = views;
		model.viewProbs = viewProbs;
		model.countProbs = countProbs;
	}

	private void OnPopupClosed(Popup popup)
	{
	}
}
