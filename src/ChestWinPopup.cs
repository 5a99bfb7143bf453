/*
 * Same win popup as CatsWinPopup, except that the star label shows the full current star count at
 * once instead of one below it.
 */
using UnityEngine;

public class ChestWinPopup : CatsWinPopup
{
	public const string prefabName = "LevelChestCompletePopup/pc_LevelChestCompletePopup";
	
	public override void SetUpWinPopup(LvlModel currentLvl, int prevScore, int currentScore, int diamondReward, int currentStarCount, bool isFirstTimeCompleted)
	{
		base.SetUpWinPopup(currentLvl, prevScore, currentScore, diamondReward, currentStarCount, isFirstTimeCompleted);

		if (starLabel != null)
		{
			starLabel.text = GetUserStars().ToString();
		}
	}
}
