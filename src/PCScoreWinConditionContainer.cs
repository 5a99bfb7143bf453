/*
 * Customises the score bar. The level title is appended to a label once the level loads, and a
 * circle rotates with the bar value. Stars are placed along a shallow arc, and a reward label
 * shows a figure computed from the score and the stars reached.
 */
using Assets.Scripts.inGame.winCondition.scoresOnStars;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PCScoreWinConditionContainer : ScoreWinConditionContainer
{
  [SerializeField] UILabel _rewardLabel;
  [SerializeField] UILabel _lvlLabel;

  [SerializeField] Transform _circleBar;

  const float _radius = .1f;

  protected override void Awake()
  {
    base.Awake();
    EventDelegate.Add(_bar.onChange, onBarChange);
  }

  protected override void Start()
  {
    base.Start();
    StartCoroutine(WaitCurrentLvl());
  }

  IEnumerator WaitCurrentLvl()
  {
    while (_inGameCycleController.CurrentLvl == null)
    {
      yield return null;
    }
    _lvlLabel.text += " " + _inGameCycleController.CurrentLvl.Title;
  }

  void onBarChange()
  {
    // A bar value from 0 to 1 maps to 0 to -180 degrees; for example, 0.5 gives -90.
    _circleBar.eulerAngles = new Vector3(_circleBar.eulerAngles.x, _circleBar.eulerAngles.y, _bar.value * -180);
  }

  /// <summary>
  /// Star thresholds are filled only by StarsPosition and matched to _starsRewards by index.
  /// </summary>
  List<int> _starsScores;
  int[] _starsRewards = { 10, 30, 60 };

  protected override void OnScoreChngedEvent(int prevScore, int currentScore)
  {
    base.OnScoreChngedEvent(prevScore, currentScore);

    if (_rewardLabel == null)
      return;

    int stepRewards = 0;
    for (int i = 0; i < _starsScores.Count; i++)
    {
      if (currentScore >= _starsScores[i])
      {
        stepRewards += _starsRewards[i];
      }
    }

    // Example: a score of 2500 with only a 2000 first star reached gives 2.5 + 10 = 12.5, which
    // Math.Round rounds to even, giving 12.
    float fullAmount = (currentScore / 1000f) + stepRewards;

    int rewardAmount = (int)Math.Round(fullAmount);

    _rewardLabel.text = rewardAmount.ToString();
  }

  protected override void StarsPosition()
  {
    float wholeScore = starWCList[starWCList.Count - 1].ScoresOnStar;

    _starsScores = new List<int>();
    foreach (WinConditionScoresOnStars item in starWCList)
    {
      _starsScores.Add(item.ScoresOnStar);

      Vector3 pos = _startPointer.position + (_endPointer.position - _startPointer.position) * item.ScoresOnStar / wholeScore * _lastStarPos;

      float temp = item.ScoresOnStar / wholeScore;

      // The y offset follows a half sine: zero at both ends and _radius at half the top score.
      pos = new Vector3(pos.x, pos.y + _radius * Mathf.Sin(Mathf.PI * temp));

      item.ScoreBarStar.position = pos;
    }

    if (starWCList.Count == 3)
    {
      // Three stars get scales of 0.6, 0.8 and 1.0 in list order.
      float defScale = .6f;
      float scaleStep = .2f;
      foreach (WinConditionScoresOnStars item in starWCList)
      {
        item.ScoreBarStar.localScale = new Vector3(defScale, defScale, defScale);
        defScale += scaleStep;
      }
    }
  }
}
