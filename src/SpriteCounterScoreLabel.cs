/*
 * Score label drawn through a SpriteCounter: the counter is initialized with the label, shows the
 * score as its count and takes color changes directly.
 */
using UnityEngine;
using Assets.modules.utils.pool;

public class SpriteCounterScoreLabel : ScoreLabel 
{
	public SpriteCounter _counterView;
	public Color _defaultColor;

	public override void initialized()
	{
		base.initialized();
		_counterView.Init();
	}

	public override void setColor(Color color)
	{
		_counterView.color = color;
	}
	
	public override Color? getColor()
	{
		return _counterView.color;
	}

	protected override void onChangeScoreValue(
		int currentScore,
		int prevScoreValue
	){
		_counterView.Count = currentScore;
	}

	protected override void onBusy()
	{
		base.onBusy();
		// Each onBusy puts the counter back to _defaultColor, clearing any earlier setColor.
		_counterView.color = _defaultColor;
	}
}
