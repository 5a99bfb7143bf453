/*
 * Shows the event's progress as a fill sprite and a row of gift markers, and refreshes the
 * remaining-time labels every frame through the CocktailEventController found in the scene. A
 * progress count in levels becomes a fraction through PROGRESS_PER_LEVEL, and the curve shapes
 * that fraction before it is used as the sprite's fill amount.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Blender : MonoBehaviour
{

	[SerializeField]
	protected UILabel day;

	[SerializeField] protected UILocalize dayLocalization;

	[SerializeField]
	protected UILabel hour;
	[SerializeField]
	protected UILocalize hourLocalization;

	[SerializeField]
	protected UISprite blenderForeground;

	[SerializeField]
	protected AnimationCurve curve;

	[SerializeField]
	protected List<GiftItem> gifts = new List<GiftItem>();

	protected CocktailEventController eventController;
    
	/// <summary>
	/// One of the event's 12 levels expressed as a fraction of the full fill, so progress 12 maps
	/// to 1 before the curve is applied.
	/// </summary>
	protected const float PROGRESS_PER_LEVEL = 1/12f;

	[Serializable]
	protected class GiftItem
	{
		[SerializeField]
		public GameObject check;
		[SerializeField]
		public GameObject gift;
		[SerializeField]
		public int level;
		[SerializeField]
		public Animator animator;

		/// <summary>
		/// Check and gift are always shown inversely: true shows the check and hides the gift,
		/// false does the opposite.
		/// </summary>
		public void SetActive(bool active)
		{
			if (check != null) check.SetActive(active);
			if (gift != null) gift.SetActive(!active);
		}
	}

	public virtual void Start()
	{
		eventController = Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(CocktailEventController)) as CocktailEventController;
		
		int progress = eventController.GetProgress();

		SetBlenderProgress(progress*PROGRESS_PER_LEVEL);
		SetGiftProgress(progress);
	}

	public void Update()
	{
		if (eventController != null)
			eventController.DisplayRemainingTime(
				day, hour, dayLocalization, hourLocalization);
	}


	protected void SetBlenderProgress(float progress)
	{
		blenderForeground.fillAmount = curve.Evaluate(progress);
	}

	public virtual void SetGiftProgress(int progress)
	{
		// Unity's overloaded equality makes this true for a destroyed component, so late calls do
		// nothing; gifts at or below progress get their check, the rest show the gift.
		if (this == null) return;
		for (int i = 0; i < gifts.Count; i++)
		{
			if (gifts[i] == null) continue;

			if (gifts[i].level <= progress)
			{
				gifts[i].SetActive(true);
			}
			else
			{
				gifts[i].SetActive(false);
			}
		}
	}
}
