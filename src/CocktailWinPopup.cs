/*
 * Extends the win popup with a cocktail event reward. After the base setup it reads the event
 * progress from CocktailEventController, takes the first serialized RewardDescr with that
 * progress, grants it at once and sets rewardShow on every animator. When a reward matched, the
 * first continue press fills the blender, flies the coins and moves the reward out of the blender.
 * The next press, or the only press without a reward, fills the blender and closes. A matched
 * reward also shortens the hide delay to half a second.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class CocktailWinPopup : CatsWinPopup
{
	[SerializeField] private AnimatableBlender blender;
	[SerializeField]
	private List<RewardDescr> rewards;
	[SerializeField]
	private UISprite flyingEntity;
	[SerializeField] 
	private AnimatedAlpha rewardLabelAlpha;
	[SerializeField] 
	private GameObject flyingCompensator;

	/// <summary>
	/// CompensateFlyingEntity measures the blender's displacement against this position.
	/// </summary>
	[SerializeField] private Vector3 originalBlenderPosition;
	
    [Header("Cocktail fields")] 
    [SerializeField]
    private float BlenderFillTime = 0.7f;
	private float entityFlyTime = 3.0f;
	private float flyingCompensatorTime = 0.3f;
	private float rewardLabelAnimTime = 0.6f;
	private float rewardFlyTime = 1f;
	private float rewardAnimDuration => rewardFlyTime + 0.3f;
	private const string COCKTAIL_REWARD_EVENT = "CocktailRewardEvent";
	private CocktailEventController eventController;
	private int progress;
	private RewardDescr rewardDescr;

	/// <summary>
	/// Cleared by the first continue press that plays the reward, so later presses close the popup.
	/// </summary>
	private bool firstSkip = true;

	public void StartBlenderAnim()
	{
		blender.Animate(BlenderFillTime, OnBlenderFilled);
	}

	void OnBlenderFilled()
	{
	}

	protected override float CalcHideDelay()
	{
		if (rewardDescr != null && rewardDescr.progress == progress)
			return 0.5f;

		return base.CalcHideDelay();
	}

	/// <summary>
	/// The reward object starts at zero scale on the blender's gift slot for its progress. It then
	/// returns to its layout position over rewardFlyTime, scales to one in 0.6 / 1.4 ≈ 0.43 s, and
	/// fades its label in over 0.6 s. Callers check rewardDescr before calling.
	/// </summary>
	private void ShowRewardAnim()
	{
		rewardDescr.rewardObject.SetActive(true);
		
		flyingEntity.gameObject.SetActive(false);

		// Flying object from blender to position
		Vector3 originalRewardPos = rewardDescr.rewardObject.transform.position; 
		rewardDescr.rewardObject.transform.position = blender.GetGiftTransform(rewardDescr.progress).position;
		rewardDescr.rewardObject.transform.localScale = Vector3.zero;
		blender.SetGiftProgress(rewardDescr.progress);
		blender.StopBouncing(rewardDescr.progress);
		LeanTween.move(rewardDescr.rewardObject, originalRewardPos, rewardFlyTime).setEase(LeanTweenType.easeInCubic).setIgnoreTimeScale(true);

		// Show reward text
		LeanTween.value(rewardLabelAlpha.gameObject, (a) => { rewardLabelAlpha.alpha = a; }, 0.0f, 1.0f, rewardLabelAnimTime).setIgnoreTimeScale(true);
		// Scale it up
		LeanTween.scale(rewardDescr.rewardObject, Vector3.one, rewardLabelAnimTime / 1.4f).setIgnoreTimeScale(true);
	}

	void OnFirstSkip()
	{
		StartBlenderAnim();
		StartCoinsAnimation();
		
		ShowRewardAnim();
	}
	
	public void OnContinueButton()
	{
		if (firstSkip && rewardDescr != null && rewardDescr.progress == progress)
		{
			firstSkip = false;
			OnFirstSkip();
		}
		else
		{
			StartBlenderAnim();
			onCloseButton();
		}
	}

	public override void SetUpWinPopup(LvlModel currentLvl, int prevScore, int currentScore, int diamondReward, int currentStarCount, bool isFirstTimeCompleted)
	{
		base.SetUpWinPopup(currentLvl, prevScore, currentScore, diamondReward, currentStarCount, isFirstTimeCompleted);

		eventController =
			SceneComponentProvider.GetComponent(typeof(CocktailEventController)) as CocktailEventController;
		// Without the controller only the base popup runs, and no reward is granted or shown.
		if (eventController == null)
		{
			DebugConsole.Log(new System.NullReferenceException("Event controller is null"), false, (Object)null, LogType.Exception);
			return;
		}

		progress = eventController.GetProgress();
		
		foreach (RewardDescr temp in rewards)
		{
			// Only the first entry matching the progress is used.
			if (temp.progress == progress)
			{
				rewardDescr = temp;

				if (rewardDescr != null)
				{
					// The reward is granted during setup, before any button press.
					eventController.GiveReward(rewardDescr.rewardName, COCKTAIL_REWARD_EVENT);
				}
				else
				{
					DebugConsole.Log(new System.Exception("Failed to get RewardDesc for progress " + progress), false, (Object)null, LogType.Exception);
				}

				// Reward show on all animators
				foreach (Animator animator in animators)
				{
					animator.SetBool("rewardShow",true);
				}

				break;
			}
		}
	}


	/// <summary>
	/// Each call moves the compensator by the blender's full offset from its original position,
	/// measured from where the compensator is now. A blender 1 unit above its original spot lifts
	/// it another unit on every call.
	/// </summary>
	public void CompensateFlyingEntity()
	{
		// Берем позицию блендера
		Vector3 targetBlender = blender.transform.position;
		// Высчитываем его смещение
		Vector3 offset = targetBlender - originalBlenderPosition;

		// Цепляем виджетик так, чтобы он оставался там, где оставался
		Vector3 newPosition = offset + flyingCompensator.transform.position;
		
		LeanTween.move(flyingCompensator, newPosition, flyingCompensatorTime).setEase(LeanTweenType.easeInOutCubic).setIgnoreTimeScale(true);
	}

	[System.Serializable]
	protected class RewardDescr
	{
		public int progress;
		public string rewardName;
		public GameObject rewardObject;
		public string spriteName;
	}
}
