/*
 * Sets probabilities for a surprise box: which element view appears and which count, from 1 to 3,
 * appears. A toggle chooses between a fixed blocker view list and a fixed bonus view list.
 * InitProbs picks blockers only when the given views are exactly the blocker set. SetupViews
 * spawns one probability input with an icon per view, then SetupCountProbs spawns three count
 * inputs. ClearLayouts destroys both sets before a rebuild. Accept parses every input into a
 * SurpriseBoxResult and passes it to OnAccept before closing.
 */
using System;
using System.Collections.Generic;
using Assets.scripts.Match3Editor.InGameEditor4;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Modules.utils;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// A prefab part that holds one probability input field and a parent transform for its icon or
/// label.
/// </summary>
public class SingleProbabilityView : MonoBehaviour
{
	public UIInput input;
	public Transform iconParent;
}

public class SupriseBoxSetupPopup : BaseNGUIPopup
{
	public UIToggle blockersToggle;
	public UIGrid elementProbsTable;
	public UIGrid countProbsTable;
	public SingleProbabilityView probabilityPrefab;
	public UILabel labelPrefab;

	public Action<SurpriseBoxResult> OnAccept;

	Dictionary<int, SingleProbabilityView> countProbabilities;
	Dictionary<string, SingleProbabilityView> elementProbabilities;
	Dictionary<string, ElementLayout> viewToLayout;
	/// <summary>
	/// Holds the last toggle value that was applied, so BlockersToggleChanged rebuilds only on a
	/// real change.
	/// </summary>
	bool prevState;

    List<string> blockerViews = new List<string> { "jb_chain1", "iceBlock1", "jb_plague" };
	List<string> bonusViews = new List<string> { "fireworkBlockView", "bigBombBlockView", "bigTntBombBlockView", "tntBombBlockView" };

	public class SurpriseBoxResult
	{
		/// <summary>
		/// Maps view name to probability, and count (1 to 3) to probability.
		/// </summary>
		public Dictionary<string, float> viewProbs = new Dictionary<string, float>();
		public Dictionary<int, float> countProbs = new Dictionary<int, float>();
	}

	public void SetDefaults()
	{
		foreach (var probability in countProbabilities)
		{
			probability.Value.input.value = "0.33333333";
		}

		foreach (var probability in elementProbabilities)
		{
			// Every view gets an equal share; with the four bonus views, each gets 0.25.
			probability.Value.input.value = (1.0f/ elementProbabilities.Count).ToString();
		}
	}

	/// <summary>
	/// Divides each input by the sum of its group, so counts 1, 1, 2 become 0.25, 0.25, 0.5. An
	/// unparseable input throws, and a sum of zero gives non-finite values.
	/// </summary>
	public void Normalize()
	{
		float sum = 0;
		foreach (var probability in countProbabilities)
		{
			sum += float.Parse(probability.Value.input.value);
		}

		foreach (var probability in countProbabilities)
		{
			probability.Value.input.value = (float.Parse(probability.Value.input.value) / sum).ToString();
		}

		sum = 0;
		foreach (var probability in elementProbabilities)
		{
			sum += float.Parse(probability.Value.input.value);
		}

		foreach (var probability in elementProbabilities)
		{
			probability.Value.input.value = (float.Parse(probability.Value.input.value) / sum).ToString();
		}
	}

	public void OnAcceptButton()
	{
		// The inputs are parsed only when a handler is attached, and the popup closes either way.
		if (OnAccept != null)
		{
			SurpriseBoxResult result = new SurpriseBoxResult();
			foreach (var probabilityPair in countProbabilities)
			{
				result.countProbs.Add(probabilityPair.Key, Single.Parse(probabilityPair.Value.input.value));
			}

			foreach (var probabilityPair in elementProbabilities)
			{
				result.viewProbs.Add(probabilityPair.Key, Single.Parse(probabilityPair.Value.input.value));
			}

			OnAccept(result);
		}

		onCloseButton();
	}

	public void InitProbs(List<string> views, List<float> viewProbs, List<float> countProbs)
	{
		// A set comparison ignores order and duplicates, so any ordering of the three blocker
		// views selects blocker mode.
		if (new HashSet<string>(views).SetEquals(new HashSet<string>(blockerViews)))
		{
			prevState = true;
			blockersToggle.value = true;
			// The stored probabilities are passed through, and entry i of viewProbs pairs with
			// view i of the chosen list.
			SetupViews(true, viewProbs, countProbs);
		}
		else
		{
			prevState = false;
			blockersToggle.value = false;
			SetupViews(false, viewProbs, countProbs);
		}
	}

	public void OnCancelButton()
	{
		onCloseButton();
	}

	public void BlockersToggleChanged()
	{
		if (blockersToggle.value != prevState)
		{
			prevState = blockersToggle.value;
			ClearLayouts();
			// A rebuild from the toggle passes no stored probabilities, so every input falls back
			// to an equal default.
			SetupViews(blockersToggle.value);
		}
	}

	void FillAllowedLayouts(List<string> allowedViews)
	{
		BrushSelector selector = SceneComponentProvider.GetComponent(typeof (BrushSelector)) as BrushSelector;
		viewToLayout = new Dictionary<string, ElementLayout>();
		for (int i = 0; i < allowedViews.Count; i++)
		{
			// A view without a brush is left out of viewToLayout.
			Brush brush = selector.GetBrush(null, allowedViews[i], null);
			if (brush != null)
			{
				viewToLayout[allowedViews[i]] = brush.GetLayout();
			}
		}
	}

	void SetupViews(bool blockers, List<float> viewProbs = null, List<float> countProbs = null)
	{
		if (blockers)
		{
			SetupViews(blockerViews, viewProbs, countProbs);
		}
		else
		{
			SetupViews(bonusViews, viewProbs, countProbs);
		}
	}

	void SetupCountProbs(List<float> countProbs)
	{
		countProbabilities = new Dictionary<int, SingleProbabilityView>();
		for (int i = 1; i <= 3; i++)
		{
			var probView = Instantiate(probabilityPrefab, countProbsTable.transform).GetComponent<SingleProbabilityView>();
			var label = Instantiate(labelPrefab.gameObject, probView.iconParent).GetComponent<UILabel>();
			label.text = i.ToString();
			label.gameObject.SetActive(true);
			countProbabilities.Add(i, probView);
			probView.gameObject.SetActive(true);
			if (countProbs != null)
			{
				// countProbs needs at least three entries, with entry i-1 belonging to count i.
				probView.input.value = countProbs[i-1].ToString();
			}
			else
			{
				probView.input.value = 0.33333334f.ToString();
				
			}
		}

		// The reposition is deferred through DelayedCall, so the grid lays out the new children
		// after this call, not during it.
		CoroutineRunner.Instance.DelayedCall(
			() =>
			{
				countProbsTable.Reposition();
			},
			1);
	}

	void SetupViews(List<string> allowedViews, List<float> viewProbs, List<float> countProbs)
	{
		elementProbabilities = new Dictionary<string, SingleProbabilityView>();
		FillAllowedLayouts(allowedViews);
		for (int i = 0; i < allowedViews.Count; i++)
		{
			// The indexer throws for a view that got no layout in FillAllowedLayouts.
			ElementLayout layout = viewToLayout[allowedViews[i]];
			var probView = Instantiate(probabilityPrefab.gameObject, elementProbsTable.transform).GetComponent<SingleProbabilityView>();
			ElementLayout newLayout = Instantiate<ElementLayout>(layout, probView.iconParent);
			elementProbabilities.Add(allowedViews[i], probView);
			if (viewProbs != null)
			{
				// viewProbs needs an entry for each allowed view, in the same order.
				probView.input.value = viewProbs[i].ToString();
			}
			else
			{
				probView.input.value = (1.0f / allowedViews.Count).ToString();
			}

			probView.gameObject.SetActive(true);
		}

		// The count inputs are rebuilt every time the view inputs are.
		SetupCountProbs(countProbs);

		CoroutineRunner.Instance.DelayedCall(
			() =>
			{
				elementProbsTable.Reposition();
			}, 1);
	}

	void ClearLayouts()
	{
		if (elementProbabilities != null)
		{
			foreach (var view in elementProbabilities)
			{
				Destroy(view.Value.gameObject);
			}

			elementProbabilities.Clear();
		}

		if (countProbabilities != null)
		{
			foreach (var count in countProbabilities)
			{
				Destroy(count.Value.gameObject);
			}

			countProbabilities.Clear();
		}
	}
}
