/*
 * Draws the blender fill and gift markers one level at a time. Start draws the state one level
 * behind the controller's progress. Each Animate call then tweens the fill across one more level
 * and, when the tween completes, triggers the bounce on the gift of the level just reached.
 */
using System;
using UnityEngine;

public class AnimatableBlender : Blender
{
	private const string BOUNCING_TRIGGER = "bounce";
	/// <summary>
	/// Number of levels already drawn. It starts at progress minus one, so the most recent level is
	/// left for Animate to show.
	/// </summary>
	private int startLevelsPassed;


	public override void Start()
	{
		eventController = Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(CocktailEventController)) as CocktailEventController;

		startLevelsPassed = eventController.GetProgress() - 1;

		SetBlenderProgress(startLevelsPassed*PROGRESS_PER_LEVEL);
		SetGiftProgress(startLevelsPassed);
	}

	public void Animate(float duration, System.Action onEnd = null)
	{
		// Returns once the drawn count has caught up with the controller. With progress 4 and 3
		// drawn, one call tweens the fill from 3/12 to 4/12 and advances the count to 4.
		if (startLevelsPassed == eventController.GetProgress()) return;

		int reachedLevel = startLevelsPassed + 1;
		LeanTween
			.value(this.gameObject, val => SetBlenderProgress(val), startLevelsPassed*PROGRESS_PER_LEVEL, (startLevelsPassed+1) * PROGRESS_PER_LEVEL, duration)
			.setOnComplete(() => { SetBouncing(reachedLevel); if (onEnd != null) onEnd(); })
			.setIgnoreTimeScale(true);

		startLevelsPassed++;
	}

    private void SetBouncing(int progress)
    {
	    for (int i = 0; i < gifts.Count; i++)
	    {
		    if (gifts[i].level == progress)
		    {
			    gifts[i].animator.SetTrigger(BOUNCING_TRIGGER);
		    }
	    }
    }
    
    public void StopBouncing(int progress)
    {
	    for (int i = 0; i < gifts.Count; i++)
	    {
		    if (gifts[i].level == progress)
		    {
			    gifts[i].SetActive(true);
		    }
	    }
    }

    public Transform GetGiftTransform(int level)
    {
	    for (int i = 0; i < gifts.Count; i++)
	    {
		    if (gifts[i].level == level)
		    {
			   return gifts[i].gift.transform; 
		    }
	    }

	    return null;
    }

    public Vector3 GetFlyTarget()
    {
	    return transform.localPosition;
    }
}
