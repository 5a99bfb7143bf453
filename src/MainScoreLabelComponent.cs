/*
 * Destroys the attached score label once its value has gone unchanged for _duration seconds; the
 * timer restarts on each score change and whenever the component is enabled.
 */
using UnityEngine;

[RequireComponent(typeof(ScoreLabel))]
public class MainScoreLabelComponent : MonoBehaviour
{
	public float _duration;
	
	private float lastScoreValueUpdateTime;
	private ScoreLabel scoreLabel;
	
	void Awake()
	{
		scoreLabel = (ScoreLabel)GetComponent(typeof(ScoreLabel));
		
		scoreLabel.onChangeScoreValueEvent += onChangeScoreValueEvent;
	}
	
	protected void onChangeScoreValueEvent(ScoreLabel sender)
	{
		lastScoreValueUpdateTime = Time.time;
	}
	
	void OnEnable()
	{
		lastScoreValueUpdateTime = Time.time;
	}
	
	void Update()
	{
		// Example: with a duration of 2 and a last change at 10.0 s, destroySelf runs on the first
		// frame after 12.0 s.
		if(Time.time > lastScoreValueUpdateTime + _duration)
		{
			scoreLabel.destroySelf();
		}	
	}
}
