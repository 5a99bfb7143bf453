/*
 * Copies the current score into an optional label and snaps the three score-bar stars onto
 * designer-placed transforms. isStarHasPosition makes positioning run once, until a resolution
 * change or the delayed coroutine resets it.
 */
using Assets.Scripts.inGame.winCondition.scoresOnStars;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CatsScoreWinConditionContainer : ScoreWinConditionContainer
{
  [SerializeField]
  UILabel scoreLabel;

	[SerializeField]
	List<Transform> starsPositions;

	bool isStarHasPosition = false;

	protected override void OnScoreChngedEvent(int prevScore, int currentScore)
  {
    base.OnScoreChngedEvent(prevScore, currentScore);
    if (scoreLabel != null)
    {
      scoreLabel.text = currentScore.ToString();
    }
  }

	protected override void StarsPosition()
	{
		if (isStarHasPosition)
		{
			return;
		}
		// Positioning applies only with exactly three stars and three targets; otherwise the flag
		// stays false.
		if (starWCList.Count != 3 || starsPositions.Count != 3)
		{
			return;
		}
		isStarHasPosition = true;
		for (int i = 0; i < starsPositions.Count; i++)
		{
			starWCList[i].ScoreBarStar.position = starsPositions[i].position;
		}
	}

	protected override void ResolutionChange(Vector2 resolution)
	{
		isStarHasPosition = false;
		base.ResolutionChange(resolution);
	}

	protected override IEnumerator StarsPositionWait()
	{
		// Waits two frames before placing the stars.
		yield return null;
		yield return null;
		isStarHasPosition = false;
		StarsPosition();
	}
}
